/*
 * Serializable tuning data: screen and UI scale lists with a switch to disable screen scales, plus
 * initial and scale values for paddle and ball speeds.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MainControlDefinition
{
    public bool disableScreenScales = false;
    public List<ScreenScales> screen_scales = new List<ScreenScales>();
    public List<ScreenScales> ui_scales = new List<ScreenScales>();

    public float paddle_speed_init = 14;
    public float paddle_speed_scale = 2;

    public float ball_speed_init = 10;
    public float ball_speed_scale = 1;
    public float ball_speed_trigger = 1;
}
