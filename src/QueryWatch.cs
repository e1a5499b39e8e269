/*
 * A registry of QueryBase jobs that survives scene loads and that other code polls for overall
 * loading state. Progress averages only the active queries, IsActive reports whether any query is
 * active, and GetCurrentJob joins their job names one per line. Each static entry returns a
 * neutral value when no instance exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class QueryWatch : MonoBehaviour
{
    static QueryWatch s_instance = null;
    public static bool Exists() { return s_instance != null; }

    List<QueryBase> queryBases = new List<QueryBase>();

    private void Awake()
    {
        // A later instance replaces the earlier one as the static target.
        s_instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        s_instance = null;
    }

    public static void AddQuery(QueryBase query)
    {
        // Duplicates are ignored, so each query is listed once.
        if (s_instance == null || s_instance.queryBases.Contains(query))
            return;

        s_instance.queryBases.Add(query);
    }

    public static void RemoveQuery(QueryBase query)
    {
        if (s_instance == null || !s_instance.queryBases.Contains(query))
            return;

        s_instance.queryBases.Remove(query);
    }

    public static float GetProgress(bool default_completed = false)
    {
        // With no instance or no active query, default_completed chooses 1 (done) or 0 (not
        // started).
        if (s_instance == null)
            return (default_completed) ? 1.0f : 0.0f;

        int queries = 0;
        float progress = 0;
        for (int i = 0; i < s_instance.queryBases.Count; i++)
        {
            QueryBase query = s_instance.queryBases[i];

            if (!query.Active)
                continue;

            queries++;
            progress += query.Progress;
        }

        // Example: two active queries at 0.5 and 1.0 give 0.75. Inactive ones are skipped, so they
        // never lower the average.
        if (queries == 0)
            return (default_completed) ? 1.0f : 0.0f;
        else
            return progress / queries;
    }

    public static bool IsActive()
    {
        if (s_instance == null)
            return false;

        for (int i = 0; i < s_instance.queryBases.Count; i++)
        {
            if (s_instance.queryBases[i].Active)
                return true;
        }
        return false;
    }

    public static string GetCurrentJob()
    {
        if (s_instance == null)
            return string.Empty;

        string s = string.Empty;
        string newJob = string.Empty;
        for (int i = 0; i < s_instance.queryBases.Count; i++)
        {
            if (s_instance.queryBases[i].Active)
            {
                newJob = s_instance.queryBases[i].CurrentJob;
                // Null or empty job names are skipped, and a newline goes only between entries.
                if (!string.IsNullOrEmpty(newJob))
                {
                    if (!string.IsNullOrEmpty(s))
                        s += '\n';
                    s += s_instance.queryBases[i].CurrentJob;
                }
            }
        }

        return s;
    }
}
