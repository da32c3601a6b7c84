/*
 * Estimates painted coverage by sampling. On the first Drawing it keeps the grid cells whose
 * centres the collider contains. Each Drawing then marks or erases cells within brushRadius of
 * points spaced along the stroke. Progress is marked cells over kept cells, and EndDraw breaks the
 * stroke.
 */
using UnityEngine;

/// <summary>
/// Tells how much of its collider's area has been painted over: a grid over the collider's bounds
/// </summary>
public class PaintCompleteChecker : MonoBehaviour
{
    /// <summary>
    /// The number of cells per side. The grid is built once, so changes after the first Drawing
    /// have no effect.
    /// </summary>
    public int gridSize = 20;
    /// <summary>
    /// Radius of the brush in world units
    /// </summary>
    public float brushRadius = 0.3f;

    Collider2D m_collider;
    Bounds m_bounds;
    bool[] m_area;
    bool[] m_painted;
    int m_areaCount;
    int m_paintedCount;

    bool m_hasLastPoint;
    Vector2 m_lastPoint;

    public float Progress
    {
        // For example, 120 marked of 300 kept cells gives 0.4. A collider that covers no cell
        // centre gives 0.
        get { return m_areaCount > 0 ? (float)m_paintedCount / m_areaCount : 0f; }
    }

    void BuildGrid()
    {
        m_collider = GetComponent<Collider2D>();
        m_bounds = m_collider.bounds;
        m_area = new bool[gridSize * gridSize];
        m_painted = new bool[gridSize * gridSize];
        for (int y = 0; y < gridSize; y++)
        {
            for (int x = 0; x < gridSize; x++)
            {
                if (m_collider.OverlapPoint(CellCenter(x, y)))
                {
                    m_area[y * gridSize + x] = true;
                    m_areaCount++;
                }
            }
        }
    }

    Vector2 CellCenter(int x, int y)
    {
        return new Vector2(m_bounds.min.x + (x + 0.5f) * m_bounds.size.x / gridSize,
            m_bounds.min.y + (y + 0.5f) * m_bounds.size.y / gridSize);
    }

    public void Drawing(Vector3 screenPos, Camera cam, bool isErase)
    {
        if (cam == null)
            cam = Camera.main;

        if (m_area == null)
            BuildGrid();

        Vector2 point = cam.ScreenToWorldPoint(screenPos);
        if (m_hasLastPoint)
        {
            // Samples every half brush radius, at least 0.01, so a fast stroke leaves no gaps. For
            // example, radius 0.3 and a 0.6 move give a step of 0.15 and 4 samples.
            float step = Mathf.Max(0.01f, brushRadius * 0.5f);
            int count = Mathf.CeilToInt(Vector2.Distance(m_lastPoint, point) / step);
            for (int i = 1; i <= count; i++)
            {
                // Starts at i = 1 because the previous call already marked the previous point.
                Mark(Vector2.Lerp(m_lastPoint, point, (float)i / count), isErase);
            }
        }
        else
        {
            Mark(point, isErase);
        }
        m_lastPoint = point;
        m_hasLastPoint = true;
    }

    public void EndDraw()
    {
        m_hasLastPoint = false;
    }

    void Mark(Vector2 point, bool isErase)
    {
        for (int y = 0; y < gridSize; y++)
        {
            for (int x = 0; x < gridSize; x++)
            {
                int index = y * gridSize + x;
                // Skips cells outside the shape and cells already in the wanted state, so a cell
                // never moves the count twice.
                if (!m_area[index] || m_painted[index] == !isErase)
                    continue;
                if (Vector2.Distance(CellCenter(x, y), point) <= brushRadius)
                {
                    m_painted[index] = !isErase;
                    m_paintedCount += isErase ? -1 : 1;
                }
            }
        }
    }
}
