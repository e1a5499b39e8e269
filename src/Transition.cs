using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Persistent screen transition: fades out, runs the requested action at the darkest point, then
/// fades back in. Requests made during a transition wait their turn, in call order. The object is
/// created on first use when the scene holds none.
/// </summary>
public class Transition : MonoBehaviour
{
    /// <summary>
    /// Optional full-screen image whose alpha follows the fade.
    /// </summary>
    [SerializeField]
    private Image m_fade;
    [SerializeField]
    private float m_halfDuration = 0.1f;

    private Queue<Action> m_actions = new Queue<Action>();
    private bool m_running;

    private static Transition s_instance = null;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        s_instance = this;
        SetAlpha(0);
    }

    void OnDestroy()
    {
        if (s_instance == this)
            s_instance = null;
    }

    public static void Do(Action action)
    {
        if (s_instance == null)
        {
            new GameObject("Transition").AddComponent<Transition>();
        }

        s_instance.m_actions.Enqueue(action);
        if (!s_instance.m_running)
        {
            s_instance.m_running = true;
            s_instance.StartCoroutine(s_instance.Run());
        }
    }

    IEnumerator Run()
    {
        while (m_actions.Count > 0)
        {
            for (float t = 0; t < m_halfDuration; t += Time.deltaTime)
            {
                SetAlpha(t / m_halfDuration);
                yield return null;
            }
            SetAlpha(1);

            Action action = m_actions.Dequeue();
            bool done = false;
            try
            {
                if (action != null)
                {
                    action();
                }
                done = true;
            }
            finally
            {
                // An action that throws ends this run; the next Do starts a new one.
                if (!done)
                {
                    m_running = false;
                    SetAlpha(0);
                }
            }

            for (float t = 0; t < m_halfDuration; t += Time.deltaTime)
            {
                SetAlpha(1 - t / m_halfDuration);
                yield return null;
            }
            SetAlpha(0);
        }
        m_running = false;
    }

    void SetAlpha(float alpha)
    {
        if (m_fade == null)
            return;

        Color c = m_fade.color;
        c.a = alpha;
        m_fade.color = c;
        m_fade.gameObject.SetActive(alpha > 0);
    }
}
