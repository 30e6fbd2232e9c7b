// Stand-in for TouchKit's TKRect: a screen rectangle in pixels, origin at the bottom left.
using UnityEngine;

public struct TKRect
{
    public float x;
    public float y;
    public float width;
    public float height;

    public TKRect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }

    public TKRect(float width, float height, Vector2 center)
    {
        this.width = width;
        this.height = height;
        x = center.x - width * 0.5f;
        y = center.y - height * 0.5f;
    }

    internal bool Contains(Vector2 point)
    {
        return point.x >= x && point.x <= x + width && point.y >= y && point.y <= y + height;
    }
}
