/*
 * Keeps a set of Line handles and draws them after the camera renders. It uses immediate-mode GL
 * with the world camera's view matrix, so start and end are world coordinates.
 */
using System.Collections.Generic;
using UnityEngine;

public class LineManager : BaseGameObject
{
    public Material mat;
    private HashSet<Line> lines = new HashSet<Line>();

    void OnPostRender()
    {
        if (lines.Count == 0)
        {
            return;
        }
        // Unity's bool conversion is false for an unassigned or destroyed material, so nothing is
        // drawn then.
        if (!(bool)mat)
        {
            Debug.LogError("Please Assign a material on the inspector");
            return;
        }
        GL.PushMatrix();
        mat.SetPass(0);
        GL.LoadIdentity();
        GL.MultMatrix(backbone.worldCamera.cameraInstance.worldToCameraMatrix);
        foreach (Line line in lines)
        {
            GL.Begin(GL.LINES);
            GL.Color(line.color);
            GL.Vertex(line.start);
            GL.Vertex(line.end);
            GL.End();
        }
        GL.PopMatrix();
    }

    public Line AddLine(Vector3 start, Vector3 end, Color color)
    {
        Line l = new Line(this, start, end, color);
        lines.Add(l);
        return l;
    }

    public void RemoveLine(Line l)
    {
        lines.Remove(l);
    }
}
