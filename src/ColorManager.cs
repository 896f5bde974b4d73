/*
 * Each frame, picks a background colour from colors by adding the day count, the offset and the
 * number of changeDistance steps run. It writes the colour to the main camera only when the index
 * changes, and it can howl when a distance step, not a new day, causes the change.
 */
using System;
using UnityEngine;

/// <summary>
/// Picks the colour theme by day, offset and distance run, and puts it on the main camera's
/// background.
/// </summary>
public class ColorManager : MonoBehaviour
{
    public Color[] colors;
    public int offset;
    public bool changeDaily = true;
    public float changeDistance = 250;
    public bool playGhostHowlOnThemeChange;

    int _theme = -1;
    int _step;

    void Update()
    {
        if (colors == null || colors.Length == 0)
        {
            return;
        }

        int step = changeDistance > 0 ? (int)(Main.instance.player.meters / changeDistance) : 0;
        int day = changeDaily ? (int)(DateTime.Now.Date - new DateTime(2000, 1, 1)).TotalDays : 0;
        // For example, with four colours, day 9000, offset 0 and 600 m at 250 m per step: step 2,
        // and 9002 % 4 = 2. The double modulo keeps a negative offset in range.
        int index = ((day + offset + step) % colors.Length + colors.Length) % colors.Length;

        if (index != _theme)
        {
            if (_theme >= 0 && step > _step && playGhostHowlOnThemeChange)
            {
                Main.instance.PlayGhostHowl();
            }
            _theme = index;
            Camera.main.backgroundColor = colors[index];
        }
        _step = step;
    }
}
