/*
 * Maps DetailLevels, PaddleControlType and GameScenes values to fixed uppercase names that match
 * the case labels. Any value no case lists, such as an integer cast to the enum, returns
 * "unknown".
 */
using UnityEngine;

public class EnumConvert {
	public static string ToString(DetailLevels e)
	{
		switch (e) {
			case DetailLevels.HIGH:
				return "HIGH";
			case DetailLevels.LOW:
				return "LOW"; 
			case DetailLevels.MAX:
				return "MAX"; 
			case DetailLevels.MEDIUM:
				return "MEDIUM"; 
			case DetailLevels.TOASTER:
				return "TOASTER"; 
		}
		// Reached only by values outside the five listed cases.
		return "unknown";
	}

	public static string ToString(PaddleControlType e)
	{
		switch (e) {
			case PaddleControlType.CURSOR:
				return "CURSOR";
			case PaddleControlType.EASYBOT:
				return "EASYBOT"; 
			case PaddleControlType.HARDBOT:
				return "HARDBOT"; 
			case PaddleControlType.KEYBOARD:
				return "KEYBOARD"; 
		}
		return "unknown";
	}

	public static string ToString(GameScenes e)
	{
		switch (e) {
			case GameScenes.GAME:
				return "GAME";
			case GameScenes.HELP:
				return "HELP"; 
			case GameScenes.LEADERBOARD:
				return "LEADERBOARD"; 
			case GameScenes.LOADING:
				return "LOADING";
			case GameScenes.LOSING:
				return "LOSING";
			case GameScenes.MENU:
				return "MENU"; 
			case GameScenes.NONE:
				return "NONE"; 
			case GameScenes.OPTIONS:
				return "OPTIONS"; 
			case GameScenes.PAUSE:
				return "PAUSE"; 
		}
		// Reached only by values outside the nine listed scenes.
		return "unknown";
	}


}
