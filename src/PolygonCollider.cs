using System;
using System.Collections.Generic;
using UnityEngine;

public class PolygonCollider
{
	private List<Vector2> points;
	public int mask;
	
	public PolygonCollider()
	{
		points = new List<Vector2>();
		mask = 1;
	}

    public void AddPoint(Vector2 point)
    {
        points.Add(point);
    }

    public List<Vector2> GetPoints()
	{
		// This is the live list, so changes to it reshape the collider.
		return points;
	}
	
    public bool IsPointInside(float x, float y)
    {
        //generate a random point to run a line through
        float randomPointX = UnityEngine.Random.value - 0.5f; //-0.5 to 0.5
        float randomPointY = UnityEngine.Random.value - 0.5f; //-0.5 to 0.5

        //Make sure the random point is not 0, 0
        if (randomPointX == 0.0f && randomPointY == 0.0f) {
            // A zero offset would make the segment a single point that could cross no edge.
            randomPointY = 1.0f;
        }

        //move the random point away and find its position on the map
        float endPointX = x + randomPointX * 1000.0f;
        // Each axis offset reaches at most 500 units.
        float endPointY = y + randomPointY * 1000.0f;

		int intersections = 0;
		
		for (int i = 0; i < points.Count; i++)
		{
			// Wrapping the last index to 0 closes the shape. An empty list runs no loop and
			// reports outside, and a single point forms an edge with itself.
			int j = (i + 1) % points.Count;
			
			if (Collisions.LinesIntersect(points[i].x, points[i].y, points[j].x, points[j].y, x, y, endPointX, endPointY))
			{
				intersections++;
			}
        }
		
		// An odd crossing count means the position is inside.
		return ((intersections % 2) == 1);
    }
	
	public bool IsPointInside(float x, float y, ref float randomPointOnEdgeX, ref float randomPointOnEdgeY)
    {
        //generate a random point to run a line through
        float randomPointX = UnityEngine.Random.value - 0.5f; //-0.5 to 0.5
        float randomPointY = UnityEngine.Random.value - 0.5f; //-0.5 to 0.5

        //Make sure the random point is not 0, 0
        if (randomPointX == 0.0f && randomPointY == 0.0f) {
            randomPointY = 1.0f;
        }

        //move the random point away and find its position on the map
        float endPointX = x + randomPointX * 1000.0f;
        float endPointY = y + randomPointY * 1000.0f;

		int intersections = 0;

        float iX = 0.0f;
        float iY = 0.0f;

        float smallestDistance = 0.0f;
        float finalX = 0.0f;
        float finalY = 0.0f;

        for (int i = 0; i < points.Count; i++)
		{
			int j = (i + 1) % points.Count;
			
			if (Collisions.LinesIntersect(points[i].x, points[i].y, points[j].x, points[j].y, x, y, endPointX, endPointY, ref iX, ref iY))
			{
				intersections++;

                if (intersections == 1) {
                    finalX = iX;
                    finalY = iY;

                    smallestDistance = (iX - x) * (iX - x) + (iY - y) * (iY - y);
                } else if ((iX - x) * (iX - x) + (iY - y) * (iY - y) < smallestDistance) {
                    finalX = iX;
                    finalY = iY;
                    smallestDistance = (iX - x) * (iX - x) + (iY - y) * (iY - y);
                }
			}
        }
		
        // When nothing is crossed, the ref values keep whatever the caller passed in.
        if (intersections > 0)
        {
            randomPointOnEdgeX = finalX;
            randomPointOnEdgeY = finalY;
        }

		return ((intersections % 2) == 1);
    }
}
