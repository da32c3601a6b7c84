/*
 * Keeps a transparent RGBA32 canvas the size of sourceTexture, hands it to the RawImage, Image,
 * SpriteRenderer or Renderer on the same object, and paints into it from screen positions. Drawing
 * maps a screen point to the canvas's UV space, then stamps the pen texture's alpha mask along the
 * segment from the previous point, so fast strokes leave no gaps. Each stamped pixel takes
 * sourceTexture's colour at the same relative spot (white when it is not a Texture2D) and is
 * composited over what is there, or, with isErase, loses alpha. All painting happens in a CPU-side
 * Color array that is uploaded at the end of each call. Init must come first (Drawing runs it on
 * demand), and EndDraw ends the stroke.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Paints the pen's shape, coloured from sourceTexture, into a canvas texture shown by the renderer beside it
/// </summary>
public class RenderTexturePainter : MonoBehaviour
{
    /// <summary>
    /// Sets the canvas size at Init and, when it is a Texture2D, the colours painted; its pixels
    /// are read once and kept until a different texture is assigned.
    /// </summary>
    public Texture sourceTexture;
    /// <summary>
    /// Only the alpha channel is used, as the brush mask; its pixels are read on every Drawing
    /// call.
    /// </summary>
    public Texture2D penTex;
    /// <summary>
    /// Stamp size in canvas pixels is the pen size times this, rounded, at least 1: a 64-pixel pen
    /// at 0.5 stamps 32 pixels.
    /// </summary>
    public float brushScale = 1f;
    public bool isErase;

    /// <summary>
    /// The canvas and its CPU copy: m_pixels holds width*height colours, row by row from the
    /// bottom, indexed y * width + x.
    /// </summary>
    Texture2D m_canvas;
    Color[] m_pixels;
    bool m_isInited;
    float m_canvasAlpha = 1f;

    /// <summary>
    /// Previous stamp position in canvas pixels within the current stroke; Init, Dispose and
    /// EndDraw drop it, so the next Drawing stamps a single point.
    /// </summary>
    bool m_hasLastPoint;
    Vector2 m_lastPoint;

    /// <summary>
    /// The source texture whose pixels m_sourcePixels holds, compared by reference on each Drawing
    /// call.
    /// </summary>
    Texture2D m_cachedSource;
    Color[] m_sourcePixels;

    public bool isInited
    {
        get { return m_isInited; }
    }

    public float canvasAlpha
    {
        get { return m_canvasAlpha; }
        // Only the first of Graphic, SpriteRenderer and Renderer found gets the alpha; the
        // Renderer path goes through material, which gives this object its own material instance.
        set
        {
            m_canvasAlpha = value;

            var graphic = GetComponent<Graphic>();
            if (graphic)
            {
                Color c = graphic.color;
                c.a = value;
                graphic.color = c;
                return;
            }
            var sr = GetComponent<SpriteRenderer>();
            if (sr)
            {
                Color c = sr.color;
                c.a = value;
                sr.color = c;
                return;
            }
            var render = GetComponent<Renderer>();
            if (render)
            {
                Color c = render.material.color;
                c.a = value;
                render.material.color = c;
            }
        }
    }

    /// <summary>
    /// A new texture is made only when none exists or the size differs; otherwise the old one is
    /// reused and just cleared.
    /// </summary>
    public void Init()
    {
        int w = sourceTexture.width;
        int h = sourceTexture.height;
        if (m_canvas == null || m_canvas.width != w || m_canvas.height != h)
        {
            m_canvas = new Texture2D(w, h, TextureFormat.RGBA32, false);
            m_canvas.wrapMode = TextureWrapMode.Clamp;
            m_pixels = new Color[w * h];
        }
        Clear();

        // One target gets the canvas, in the order RawImage, Image, SpriteRenderer, Renderer; an
        // object with none of them is still painted but shows nothing.
        var rawImage = GetComponent<RawImage>();
        var image = GetComponent<Image>();
        var sr = GetComponent<SpriteRenderer>();
        var render = GetComponent<Renderer>();
        if (rawImage)
        {
            rawImage.texture = m_canvas;
        }
        else if (image)
        {
            // A sprite is made only when the current one does not already wrap this canvas, so a
            // second Init at the same size keeps the sprite.
            if (image.sprite == null || image.sprite.texture != m_canvas)
                image.sprite = Sprite.Create(m_canvas, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));
        }
        else if (sr)
        {
            // The replaced sprite's pixelsPerUnit is kept so the canvas fills the same world size;
            // 100 is Unity's default.
            float ppu = sr.sprite != null ? sr.sprite.pixelsPerUnit : 100f;
            if (sr.sprite == null || sr.sprite.texture != m_canvas)
                sr.sprite = Sprite.Create(m_canvas, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), ppu);
        }
        else if (render)
        {
            render.material.mainTexture = m_canvas;
        }

        canvasAlpha = 1f;
        m_hasLastPoint = false;
        m_isInited = true;
    }

    /// <summary>
    /// Clears the pixels but keeps the texture and its target binding; the next Drawing runs Init
    /// again.
    /// </summary>
    public void Dispose()
    {
        if (m_canvas != null)
        {
            Clear();
        }
        m_hasLastPoint = false;
        m_isInited = false;
    }

    /// <summary>
    /// Needs m_pixels, which only Init creates; Dispose guards its call with the canvas check.
    /// </summary>
    void Clear()
    {
        for (int i = 0; i < m_pixels.Length; i++)
        {
            m_pixels[i] = new Color(0, 0, 0, 0);
        }
        m_canvas.SetPixels(m_pixels);
        m_canvas.Apply();
    }

    public void Drawing(Vector3 screenPos, Camera cam = null)
    {
        if (!m_isInited)
            Init();

        if (cam == null)
            cam = Camera.main;

        Vector2 uv = ScreenToUV(screenPos, cam);
        // UV to canvas pixels: uv (0.5, 0.25) on a 512x256 canvas gives (256, 64). Points outside
        // 0..1 land off the canvas and Stamp clips them.
        Vector2 point = new Vector2(uv.x * m_canvas.width, uv.y * m_canvas.height);

        var pen = penTex.GetPixels();
        int penW = Mathf.Max(1, Mathf.RoundToInt(penTex.width * brushScale));
        int penH = Mathf.Max(1, Mathf.RoundToInt(penTex.height * brushScale));

        // A source that is not a Texture2D (a RenderTexture, say) leaves the pixel cache null, so
        // the pen paints white.
        var source = sourceTexture as Texture2D;
        if (source != m_cachedSource)
        {
            m_cachedSource = source;
            m_sourcePixels = source != null ? source.GetPixels() : null;
        }

        // Stamps are spaced a quarter of the smaller pen side apart, at least 1 pixel: a 40x40 pen
        // moving from (100,100) to (150,100) gives step 10, count 5 and stamps at x 110 to 150.
        // The start point is skipped because the previous call stamped it, and an unmoved point
        // stamps nothing.
        if (m_hasLastPoint)
        {
            float step = Mathf.Max(1f, Mathf.Min(penW, penH) * 0.25f);
            float dist = Vector2.Distance(m_lastPoint, point);
            int count = Mathf.CeilToInt(dist / step);
            for (int i = 1; i <= count; i++)
            {
                Stamp(Vector2.Lerp(m_lastPoint, point, (float)i / count), pen, penW, penH);
            }
        }
        else
        {
            Stamp(point, pen, penW, penH);
        }

        m_lastPoint = point;
        m_hasLastPoint = true;

        m_canvas.SetPixels(m_pixels);
        m_canvas.Apply();
    }

    public void EndDraw()
    {
        m_hasLastPoint = false;
    }

    Vector2 ScreenToUV(Vector3 screenPos, Camera cam)
    {
        var rt = transform as RectTransform;
        // UI path: the screen point goes into the rect's local space and is scaled so the rect's
        // bottom-left is (0,0) and top-right (1,1).
        if (rt != null && GetComponent<Graphic>())
        {
            Vector2 local;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, screenPos, cam, out local);
            Rect rect = rt.rect;
            return new Vector2((local.x - rect.xMin) / rect.width, (local.y - rect.yMin) / rect.height);
        }

        Vector3 localPos = transform.InverseTransformPoint(cam.ScreenToWorldPoint(screenPos));
        var sr = GetComponent<SpriteRenderer>();
        if (sr && sr.sprite)
        {
            Bounds b = sr.sprite.bounds;
            // Sprite bounds are in the object's local space, so the local point is normalised
            // against them the same way.
            return new Vector2((localPos.x - b.min.x) / b.size.x, (localPos.y - b.min.y) / b.size.y);
        }
        // a unit quad
        return new Vector2(localPos.x + 0.5f, localPos.y + 0.5f);
    }

    void Stamp(Vector2 center, Color[] pen, int penW, int penH)
    {
        int cw = m_canvas.width;
        int ch = m_canvas.height;
        // The pen footprint is centred on the point and sampled nearest-neighbour from penTex.
        int x0 = Mathf.RoundToInt(center.x - penW * 0.5f);
        int y0 = Mathf.RoundToInt(center.y - penH * 0.5f);

        for (int py = 0; py < penH; py++)
        {
            int y = y0 + py;
            if (y < 0 || y >= ch)
                continue;
            // Maps a scaled row back to a pen row by integer division: with a 64-pixel-high pen
            // and penH 32, row 5 reads pen row 10.
            int srcPy = py * penTex.height / penH;

            for (int px = 0; px < penW; px++)
            {
                int x = x0 + px;
                if (x < 0 || x >= cw)
                    continue;

                float a = pen[srcPy * penTex.width + px * penTex.width / penW].a;
                if (a <= 0f)
                    continue;

                int index = y * cw + x;
                Color dst = m_pixels[index];
                if (isErase)
                {
                    // Erase scales alpha by 1 - a and leaves colour as it is: a = 0.5 on alpha 0.8
                    // gives 0.4.
                    dst.a *= 1f - a;
                    m_pixels[index] = dst;
                    continue;
                }

                Color src = Color.white;
                if (m_sourcePixels != null)
                {
                    // The source is sampled at the pixel's relative position, which is one to one
                    // while the canvas still has the source's size.
                    int sx = x * m_cachedSource.width / cw;
                    int sy = y * m_cachedSource.height / ch;
                    src = m_sourcePixels[sy * m_cachedSource.width + sx];
                }

                // Standard over compositing on non-premultiplied colours: outA = sa + dstA(1 -
                // sa), and colour is the weighted sum divided by outA. Red at sa 0.5 over a clear
                // pixel gives outA 0.5 and colour red*0.5/0.5, plain red.
                float sa = a * src.a;
                float outA = sa + dst.a * (1f - sa);
                if (outA <= 0f)
                    continue;
                Color res = (src * sa + dst * (dst.a * (1f - sa))) * (1f / outA);
                res.a = outA;
                m_pixels[index] = res;
            }
        }
    }
}
