/*
 * Static wrappers over Unity's Debug logging that return at once while disabled is set, and the
 * shown code never clears it. Plain variants strip angle-bracket tags before logging; the R
 * variants log the text unchanged.
 */
using UnityEngine;
using System.Text;

public class DebugTool 
{
	static bool disabled = true;

	public static void Log(string message, Object context=null)
	{
		if (disabled)
			return;
		Debug.Log(RemoveTags(message), context);
	}

	public static void LogR(string message, Object context=null)
	{
		if (disabled)
			return;
		Debug.Log(message, context);
	}

	public static void LogWarning(string message, Object context=null)
	{
		if (disabled)
			return;
		Debug.LogWarning(RemoveTags(message), context);
	}
	
	public static void LogWarningR(string message, Object context=null)
	{
		if (disabled)
			return;
		Debug.LogWarning(message, context);
	}

	public static void LogError(string message, Object context=null)
	{
		if (disabled)
			return;
		Debug.LogError(RemoveTags(message), context);
	}

	public static void LogErrorR(string message, Object context=null)
	{
		if (disabled)
			return;
		Debug.LogError(message, context);
	}

	private static string RemoveTags(string text)
	{
		StringBuilder sb = new StringBuilder();
		int start=0, end=0;
		while(start < text.Length)
 		{
			// Skips from '<' through the next '>', so an unclosed tag drops the rest of the text.
			// Example: "<b>Hi</b> x" becomes "Hi x".
			if (text[start] == '<') 
			{
				for(;start < text.Length && text[start] != '>'; start++)
				{
				}
				if (start < text.Length)
					start++;
			}
			end = start;
			for(;start < text.Length && text[start] != '<'; start++)
			{
			}
			sb.Append(text.Substring(end, start-end));
		}
		return sb.ToString();
	}
}
