/*
 * Tests whether two segments cross: segment 1 runs from (x1, y1) to (x2, y2) and segment 2 from
 * (x3, y3) to (x4, y4). Both overloads solve the parametric form. The denominator is the cross
 * product of the two directions, zero for parallel or collinear segments, which report no crossing
 * even when they overlap. A and B are the positions along each segment and must both lie in [0,
 * 1], so touching at an endpoint counts.
 */
using UnityEngine;

public class Collisions
{
	public static bool LinesIntersect ( float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4 )
	{
		float dx1 = x2 - x1;
		float dy1 = y2 - y1;
		float dx2 = x4 - x3;
		float dy2 = y4 - y3;
		float denominator = dx1 * dy2 - dy1 * dx2;
		if (denominator == 0)
		{
			return false;
		}
		float recipDenominator = 1 / denominator;
		float change_x = x3 - x1;
		float change_y = y3 - y1;
		float A = ( change_x * dy2 - change_y * dx2 ) * recipDenominator;
		if ( A < 0 || A > 1 )
		{
			return false; 
		}
		float B = ( change_x * dy1 - change_y * dx1 ) * recipDenominator;
		if ( B < 0 || B > 1 )
		{
			return false; 
		}
		return true;
	}
	
	public static bool LinesIntersect ( float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, ref float intersectionX, ref float intersectionY )
	{
		float dx1 = x2 - x1;
		float dy1 = y2 - y1;
		float dx2 = x4 - x3;
		float dy2 = y4 - y3;
		float denominator = dx1 * dy2 - dy1 * dx2;
		if (denominator == 0)
		{
			return false;
		}
		float recipDenominator = 1 / denominator;
		float change_x = x3 - x1;
		float change_y = y3 - y1;
		float A = ( change_x * dy2 - change_y * dx2 ) * recipDenominator;
		if ( A < 0 || A > 1 )
		{
			return false; 
		}
		float B = ( change_x * dy1 - change_y * dx1 ) * recipDenominator;
		if ( B < 0 || B > 1 )
		{
			return false; 
		}
		// For example, (0,0)-(2,0) against (1,-1)-(1,1) gives denominator 4 and A = 0.5, so the
		// point is (1, 0).
		intersectionX = x1 + A * dx1;
		intersectionY = y1 + A * dy1;
		return true;
	}
}
