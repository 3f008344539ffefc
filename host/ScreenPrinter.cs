// Host printout: what the screen shows, in words (nothing is drawn). The scene; in a level the player's
// position and health and the boss bar when shown; the shown texts of every canvas the builders made,
// in rows from top to bottom, with the row of the option at the cursor marked "> "; the curtain when
// not clear; then the sounds, Debug.Log lines and scene loads reported since the last printout.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class ScreenPrinter
{
    // Half the reference canvas width: a screen whose centre is further out is parked off-screen.
    private const float HalfWidth = 960f;

    public static string Describe()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("[" + StandInHost.CurrentScene + "]");

        PlayerMovement player = Scenes.Player;
        if (player != null)
        {
            Vector3 p = player.transform.position;
            sb.AppendLine($"player: ({F(p.x)}, {F(p.y)}) health {Field.Get<int>(player, "health")}/{Field.Get<int>(player, "healthMax")}");
        }

        if (Scenes.LoseScreen != null)
        {
            Animator animator = Field.Get<Animator>(Scenes.LoseScreen, "loseAnimationAnimator");
            if (animator != null)
            {
                sb.AppendLine("animation: " + animator.name + " " + animator.currentState);
            }
        }

        Scenes.Canvases.RemoveAll(c => c == null);
        foreach (Canvas canvas in Scenes.Canvases)
        {
            if (!canvas.gameObject.activeInHierarchy)
            {
                continue;
            }
            Image bossFrame = Find<Image>(canvas, "BossHealthFrame");
            if (bossFrame != null && bossFrame.enabled)
            {
                Text bossName = Find<Text>(canvas, "BossName");
                Image bossFill = Find<Image>(canvas, "BossHealthFill");
                sb.AppendLine($"boss bar: {bossName?.text} {F(bossFill.rectTransform.localScale.x)}");
            }
            DescribeTexts(canvas, sb);
            Image curtain = Find<Image>(canvas, "Curtain");
            if (curtain != null && curtain.enabled && curtain.color.a >= 0.005f)
            {
                sb.AppendLine("curtain: " + F(curtain.color.a));
            }
        }

        foreach (string report in StandInHost.TakeReports())
        {
            sb.AppendLine(report);
        }
        return sb.ToString();
    }

    private static void DescribeTexts(Canvas canvas, StringBuilder sb)
    {
        List<(Text text, Vector2 position)> shown = new List<(Text, Vector2)>();
        foreach (Text text in canvas.GetComponentsInChildren<Text>())
        {
            if (text.enabled && text.color.a > 0f && !string.IsNullOrEmpty(text.text) && OnScreen(text.transform, canvas.transform))
            {
                shown.Add((text, CanvasPosition(text.transform, canvas.transform)));
            }
        }

        // The option at the cursor: the nearest text to the cursor's right on its row.
        Text marked = null;
        Image cursor = Find<Image>(canvas, "Cursor");
        if (cursor != null && cursor.enabled)
        {
            Vector2 at = cursor.rectTransform.anchoredPosition;
            marked = shown.Where(s => Math.Abs(s.position.y - at.y) < 0.5f && s.position.x > at.x)
                .OrderBy(s => s.position.x).Select(s => s.text).FirstOrDefault();
        }

        List<List<(Text text, Vector2 position)>> rows = new List<List<(Text, Vector2)>>();
        foreach (var item in shown.OrderByDescending(s => s.position.y))
        {
            if (rows.Count > 0 && Math.Abs(rows[rows.Count - 1][0].position.y - item.position.y) < 0.5f)
            {
                rows[rows.Count - 1].Add(item);
            }
            else
            {
                rows.Add(new List<(Text, Vector2)> { item });
            }
        }
        foreach (var row in rows)
        {
            bool atCursor = row.Any(s => s.text == marked);
            string line = string.Join("   ", row.OrderBy(s => s.position.x).Select(s => OneLine(s.text.text)));
            sb.AppendLine((atCursor ? "> " : "  ") + line);
        }
    }

    // A text is off-screen when the screen holding it (its ancestor right under the canvas) is parked
    // beyond the canvas's edge.
    private static bool OnScreen(Transform t, Transform canvas)
    {
        Transform screen = t;
        while (screen.parent != null && screen.parent != canvas)
        {
            screen = screen.parent;
        }
        return screen == t || Math.Abs(screen.localPosition.x) < HalfWidth;
    }

    private static Vector2 CanvasPosition(Transform t, Transform canvas)
    {
        Vector2 position = Vector2.zero;
        for (Transform c = t; c != null && c != canvas; c = c.parent)
        {
            position += (Vector2)c.localPosition;
        }
        return position;
    }

    private static string OneLine(string text)
    {
        return string.Join(" / ", text.Split('\n').Select(part => part.Trim()));
    }

    private static T Find<T>(Canvas canvas, string name) where T : Component
    {
        return canvas.GetComponentsInChildren<T>().FirstOrDefault(c => c.name == name);
    }

    private static string F(float value)
    {
        return value.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
