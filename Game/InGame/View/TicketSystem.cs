/*
 * Keeps a list of circular reservations, each with a position, radius and team, and searches for a
 * point where a new circle fits without overlapping them. FindSpot runs up to 16 rounds. Each
 * round it clamps the candidate toward the lane and tests it against the list. With one overlap it
 * pushes the candidate out of that circle. With two or more it moves the candidate to a point that
 * touches two circles. On some rounds it shifts the candidate back by stepBack. Callers add and
 * remove reservations, and Instance holds the most recently constructed system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using UnityEngine;

namespace InGame.View
{
public class Reservation
{
	public Vector2 position;
	public GameObject gameObject;
	public float radius;
	public Common.PlayerTeam team;
}

public class TicketSystem {

	private const int FINDSPOT_STEP_BACK_ITERATIONS = 4;
	private const int FINDSPOT_MAXITERATIONS = 16;

	private static TicketSystem instance;
	
	public static TicketSystem Instance
	{get{return instance;}}
	
	public TicketSystem()
	{instance = this;}
	
	List<Reservation> reservations = new List<Reservation>();
	
	public void Clear()
	{reservations.Clear();}
	
	public Vector2 FindSpot(Vector2 target, float radius, Common.PlayerTeam team, Vector2 laneCenter, Vector2 hint, float maxSeparationFromLane, Vector2 stepBack, bool commonZone, out bool found)
	{
		for (int i = 0; i < FINDSPOT_MAXITERATIONS; i++)
		{
			// Clamping is skipped only in a common zone where |target.y| does not exceed
			// |laneCenter.y|.
			if (!commonZone || Math.Abs(target.y) > Math.Abs(laneCenter.y))
			{
		        if (Math.Abs(target.y - laneCenter.y) > maxSeparationFromLane)
		        {
		        	var stepBackPosition = new Vector3(target.x, 0, target.y);
		        	
		            // Example: laneCenter.y 0, maxSeparationFromLane 2, target.y 5 gives target.y
		            // 2, and x also drops by stepBack.x.
		            target.y = laneCenter.y + maxSeparationFromLane * Math.Sign(target.y - laneCenter.y);
		            target.x -= stepBack.x;
		        }
			}
			
			// Non-neutral reservations of the same team are ignored, while neutral ones always
			// count. Two circles overlap when the squared distance is below the squared sum of
			// their radii.
			var collisions = reservations.Where(r => (r.team == Common.PlayerTeam.Neutral || r.team != team) && (target - r.position).sqrMagnitude < MathUtils.Sqr(radius + r.radius)); 

			switch (collisions.Count())
			{
				case 0:
					found = true;
					return target;
					
				case 1:
					var colResult = collisions.ElementAt(0);
					
					var diff = target - colResult.position;
					// The candidate is placed on the reservation's circle grown by our radius, so
					// the two just touch. If the candidate sits exactly on its center, the
					// direction toward hint is used instead. The new point may overlap others,
					// which the next round checks.
					target = colResult.position + (diff != Vector2.zero ? diff : hint - colResult.position).normalized  * (colResult.radius + radius);
					
					break;
					
				case 2:
					target = TwoCirclesTangent(collisions.ElementAt(0), collisions.ElementAt(1), target, radius);
					break;
					
				default:
					// With three or more overlaps, only the two nearest to the candidate are used.
					var sortedByDistance = from col in collisions
											orderby (target - col.position).sqrMagnitude
											select col;
					
					var closest = sortedByDistance.Take(2);
					target = TwoCirclesTangent(closest.First(), closest.Last(), target, radius);

					break;
			}
			
	        // Runs on rounds 1, 5, 9 and 13.
	        if (i % 4 == 1)
	        {
	        	var stepBackPosition = new Vector3(target.x, 0, target.y);
	        	
	        	target -= stepBack;
	        }
		}
		
		// After all rounds overlap, found is false and the last candidate is returned anyway.
		found = false;
		return target;
	}
	
	/// <summary>
	/// Grows both reservations by our radius, so their intersection points are spots that touch
	/// both. It picks the point nearer the target, or keeps the target when no intersection is
	/// reported.
	/// </summary>
	Vector2 TwoCirclesTangent(Reservation r0, Reservation r1, Vector2 target, float radius)
	{
		Vector2 r0LaneIntersect, r1LaneIntersect;
		var count = MathUtils.FindCircleCircleIntersections(r0.position.x, r0.position.y, r0.radius + radius, r1.position.x, r1.position.y, r1.radius + radius, out r0LaneIntersect, out r1LaneIntersect);
		
		return count > 0 ? (r0LaneIntersect - target).sqrMagnitude < (r1LaneIntersect - target).sqrMagnitude ? r0LaneIntersect : r1LaneIntersect : target;
	}
	
	public void AddReservation(Reservation reservation)
	{
		reservations.Add(reservation);
	}
	
	public void RemoveReservation(Reservation reservation)
	{
		reservations.Remove(reservation);
	}
	
    public void OnDrawGizmos()
    {
    }
    
    struct CollisionTest {
    	public Reservation r;
    	public Vector2 diff;
    	
    	public CollisionTest(Reservation r, Vector2 target)
    	{
    		this.r = r;
    		this.diff = target - r.position;
    	}
    }
}
}
