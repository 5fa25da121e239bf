/*
 * Walks coordinates breadth-first from a start: each Next marks the current coordinate walked,
 * queues its unwalked non-diagonal neighbours, then moves to the oldest queued coordinate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoordWalk
{
	public CoordWalk(Coord startCoord)
	{
		this.current = startCoord;
	}

	public Coord GetCoord()
	{
		return this.current;
	}

	public void Next()
	{
		this.walked.Add(this.current);
		foreach (Coord item in this.current.NonDiagonalAdjacents())
		{
			if (!this.walked.Contains(item))
			{
				this.queue.Enqueue(item);
			}
		}
		// Queue.Dequeue throws InvalidOperationException when nothing is left to visit.
		this.current = this.queue.Dequeue();
	}

	private Coord current;

	private HashSet<Coord> walked = new HashSet<Coord>();

	private Queue<Coord> queue = new Queue<Coord>();
}
