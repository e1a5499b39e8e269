/*
 * Counts the jobs a subclass sets up, starts and finishes. Progress credits half for starting a
 * job and the other half for finishing it.
 */
using UnityEngine;

public abstract class QueryTriggered : QueryBase
{
    int m_totalQueries = 0;
    int m_finishedQueries = 0;
    int m_startedQueries = 0;

    public override float Progress
    {
        get
        {
            if (m_totalQueries == 0)
                return 0.0f;
            // Example: 4 set up, 4 started and 2 finished give (4 + 2) × 0.5 / 4 = 0.75.
            return (m_startedQueries + m_finishedQueries) * 0.5f / m_totalQueries;
        }
    }

    public override bool Active { get { return m_totalQueries > 0; } }

    protected void SetupNewQueries(int count)
    {
        DebugTool.Log("<color=#20807FFF>Query Setup: " + count + "</color>");
        // Counts add up, so a batch set up mid-run extends the current total.
        m_totalQueries += count;
    }

    protected void StartQuery(int count = 1)
    {
        m_startedQueries += count;
        DebugTool.Log("<color=#20807FFF>Query Started: " + count + "</color>");
    }

    protected void FinishQuery(int count = 1)
    {
        // Finishes reported while nothing is set up are ignored.
        if (m_totalQueries > 0)
        {
            DebugTool.Log("<color=#20807FFF>Query Finished: " + count + "</color>");
            m_finishedQueries += count;
            // Once finished reaches the total, all counters reset and the query becomes inactive.
            if (m_finishedQueries >= m_totalQueries)
            {
                DebugTool.Log("<color=#20807FFF>Query Completed</color>");
                m_totalQueries = 0;
                m_finishedQueries = 0;
                m_startedQueries = 0;
            }
        }
    }

    /// <summary>
    /// Ends everything at once, whatever the counts.
    /// </summary>
    protected void FinishAllQuery()
    {
        DebugTool.Log("<color=#20807FFF>Query Completed</color>");

        m_totalQueries = 0;
        m_finishedQueries = 0;
        m_startedQueries = 0;
    }
}
