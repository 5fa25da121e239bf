/*
 * Handle for one coloured segment drawn by a LineManager. Its public fields are read at each
 * render, and Remove unregisters it.
 */
using UnityEngine;

public class Line
{
    private LineManager manager;
    public Color color;
    public Vector3 start;
    public Vector3 end;

    public Line(LineManager manager, Vector3 start, Vector3 end, Color color)
    {
        this.manager = manager;
        this.start = start;
        this.end = end;
        this.color = color;
    }

    public void Remove()
    {
        manager.RemoveLine(this);
    }
}
