/*
 * Fades the screen from or to a color by drawing a full-screen quad after the camera renders. A
 * Start call records the start time, duration, color and direction, and is refused while a fade
 * runs. OnPostRender then turns elapsed time into progress and draws until progress reaches 1,
 * when the fade ends and nothing more is drawn.
 */
using UnityEngine;

public class ScreenFade {
    #region ScreenFade God code
    public Material m_FadeMaterial = null;
    float m_FadeTimeStart;
    float m_FadeTimeDelay;
    Color m_FadeColor;
    bool m_bExp;
    bool m_bToColor;
    public Texture m_FadeTexture;

    public ScreenFade() {
    }
    public void Awake() {
    }
    // return true if actually fading
    public bool IsFading() {
        // A zero or negative delay means no fade, so starting one with such a delay draws nothing.
        return m_FadeTimeDelay > 0;
    }
    public bool StartFadeFromColor(Color color, float delay, bool bExp) {
        if (IsFading()) {
            return false;
        }
        m_FadeTimeDelay = delay;
        m_FadeTimeStart = Time.time;
        m_FadeColor = color;
        m_bExp = bExp;
        m_bToColor = false;
        return true;
    }
    public bool StartFadeToColor(Color color, float delay, bool bExp) {
        if (IsFading()) {
            return false;
        }
        m_FadeTimeDelay = delay;
        m_FadeTimeStart = Time.time;
        m_FadeColor = color;
        m_bExp = bExp;
        m_bToColor = true;
        return true;
    }

    /// <summary>
    /// Progress is elapsed time over the delay; reaching 1 ends the fade, though this last call
    /// still draws. The exponent eases in: 0.5 becomes about 0.088.
    /// </summary>
    float HandleTime() {
        float t = (Time.time - m_FadeTimeStart) / m_FadeTimeDelay;
        if (t >= 1.0f) {
            m_FadeTimeDelay = 0.0f;
        }
        if (m_bExp) {
            t = Mathf.Pow(t, 3.5f);
        }
        return t;
    }

    public void OnGUI(MainCamera cam) {
    }

    public void OnPostRender() {
        if (IsFading()) {
            if ((Object)null == m_FadeMaterial) {
                m_FadeMaterial = new Material(Shader.Find("Particles/Alpha Blended"));
            }

            float   t = HandleTime();

            // The right edge's alpha leads the left by a quarter of the progress. At t = 0.5 a
            // to-color fade gives 0.67 on the right and 0.33 on the left, and both reach 1 by t =
            // 1.
            float leadAlpha = Mathf.Clamp01(t / 0.75f);             // right edge leads the fade
            float trailAlpha = Mathf.Clamp01((t - 0.25f) / 0.75f);  // left edge follows
            Color   postColor = m_FadeColor;
            postColor.a = m_bToColor ? leadAlpha : 1.0f-leadAlpha;
            Color   preColor = m_FadeColor;
            preColor.a = m_bToColor ? trailAlpha : 1.0f-trailAlpha;

            GL.PushMatrix();
            GL.LoadOrtho(); // maps the camera view to 0,0-1,1
            for (int i = 0; i < m_FadeMaterial.passCount; i++) {
                m_FadeMaterial.SetPass(i);
                GL.Begin(GL.QUADS);
                GL.Color(preColor);
                GL.TexCoord2(0.0f, 0.0f); GL.Vertex3(0.0f, 0.0f, 0.1f); // BL
                GL.Color(postColor);
                GL.TexCoord2(1.0f, 0.0f); GL.Vertex3(1.0f, 0.0f, 0.1f); // BR
                GL.TexCoord2(1.0f, 1.0f); GL.Vertex3(1.0f, 1.0f, 0.1f); // TR
                GL.Color(preColor);
                GL.TexCoord2(0.0f, 1.0f); GL.Vertex3(0.0f, 1.0f, 0.1f); // TL
                GL.End();
            }
            GL.PopMatrix();
        }
    }

    #endregion
}
