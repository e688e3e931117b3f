/*
 * Converts between AutoCAD regions and curves. Hatches and curve sets become one region by uniting
 * the regions built from each curve, and a region is exploded and its edges chained end to end
 * back into polylines. FromHatch feeds Curves.HatchToCurves output to FromCurves, which calls
 * FromCurve per item. ToPolyline uses BulgeFromCurve to turn arc edges into polyline bulges and
 * calls itself for nested regions that explosion yields. Failures inside FromHatch and FromCurve
 * give null.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;

namespace lorlaVik
{
	public class Regions
	{
		public static Region FromHatch ( Hatch hatch )
        {
			Region r = null;
            // Any exception, from HatchToCurves or from uniting, is swallowed and null is
            // returned.
            try
            {
				r = FromCurves(Curves.HatchToCurves(hatch));				
            }
            catch
            {
            }
			return r;
        }
		
		public static Region FromCurves(DBObjectCollection dbs_Curve)
		{
			Region region = null;
			// The first usable region becomes the result; each later one is united into it and
			// then disposed; an empty collection, or one with no convertible curves, gives null.
			foreach (object obj in dbs_Curve)
			{
				Region curveRegion = FromCurve(obj as Curve);
				if ((curveRegion != null))
				{
					if ((region == null))
					{
						region = curveRegion;
					}
					else
					{
						region.BooleanOperation(BooleanOperationType.BoolUnite, curveRegion);
						curveRegion.Dispose();
					}
				}
			}
			return region;
		}

		public static Region FromCurve(Curve curve)
		{
			Region region = null;
			try
			{
				DBObjectCollection curves = new DBObjectCollection();
				Polyline polyline = curve as Polyline;
				if ((polyline != null))
				{
					// A Polyline is closed in place before conversion, so the caller's curve is
					// changed.
					polyline.Closed = true;
				}
				curves.Add(curve);
				DBObjectCollection regions = Region.CreateFromCurves(curves);
				// Only the first region returned by CreateFromCurves is used.
				if (regions.Count > 0)
				{
					region = (regions[0] as Region);
				}
			}
			catch (Exception ex)
			{
				// Errors are written through EDs.WriteLine and null is returned.
				EDs.WriteLine(ex.Message, "");
			}
			return region;
		}

		public static Curve ToPolylineSingle(Region reg)
        {
			// Takes the first piece ToPolyline returns, so the region must yield at least one
			// piece.
			return ToPolyline(reg)[0] as Curve;
        }
		public static DBObjectCollection ToPolyline(Region reg)
		{
			DBObjectCollection collection = new DBObjectCollection();
			DBObjectCollection lines = new DBObjectCollection();
			reg.Explode(lines);
			// Edge points are mapped into this plane to get 2D vertices, and each finished
			// polyline is transformed back with PlaneToWorld.
			Plane plane = new Plane(Point3d.Origin, reg.Normal);
			using (plane)
			{
				bool done = false;
				while (!done && lines.Count > 0)
				{
					int openCount = 0;
					int nonCurveCount = 0;
					int firstOpen = -1;
					for (int i = 0; i < lines.Count; i++)
					{
						Curve curve = lines[i] as Curve;
						if ((curve == null))
						{
							nonCurveCount++;
						}
						else if (curve.Closed)
						{
							collection.Add(curve);
							lines.Remove(curve);
							// Closed curves pass through unchanged; i-- revisits the index the
							// removal shifted into.
							i--;
						}
						else
						{
							openCount++;
							if (firstOpen == -1)
							{
								firstOpen = i;
							}
						}
					}
					if (firstOpen >= 0)
					{
						Curve curve = (Curve)lines[firstOpen];
						Polyline polyline = new Polyline();
						polyline.SetPropertiesFrom(reg);
						// The first open edge seeds the polyline, its bulge taken in its own
						// direction.
						polyline.AddVertexAt(polyline.NumberOfVertices, curve.StartPoint.Convert2d(plane), Regions.BulgeFromCurve(curve, false), 0.0, 0.0);
						polyline.AddVertexAt(polyline.NumberOfVertices, curve.EndPoint.Convert2d(plane), 0.0, 0.0, 0.0);
						lines.Remove(curve);
						Point3d endPoint = curve.EndPoint;
						curve.Dispose();
						int countBefore = lines.Count + 1;
						// Repeats while curves remain and the previous pass removed one, each pass
						// appending the first edge that touches endPoint. An edge matched by its
						// end point is walked backwards, so its bulge is negated and its start
						// becomes the new endPoint.
						while (lines.Count > nonCurveCount && lines.Count < countBefore)
						{
							countBefore = lines.Count;
							foreach (DBObject dbobject in lines)
							{
								Curve nextCurve = dbobject as Curve;
								if ((nextCurve == null))
								{
									continue;
								}
								if (nextCurve.StartPoint == endPoint || nextCurve.EndPoint == endPoint)
								{
									double bulge = Regions.BulgeFromCurve(nextCurve, nextCurve.EndPoint == endPoint);
									if (bulge != 0.0)
									{
										// The bulge belongs to the vertex where the segment
										// starts, which is the current last vertex.
										polyline.SetBulgeAt(polyline.NumberOfVertices - 1, bulge);
									}
									if (nextCurve.StartPoint == endPoint)
									{
										endPoint = nextCurve.EndPoint;
									}
									else
									{
										endPoint = nextCurve.StartPoint;
									}
									polyline.AddVertexAt(polyline.NumberOfVertices, endPoint.Convert2d(plane), 0.0, 0.0, 0.0);
									lines.Remove(dbobject);
									dbobject.Dispose();
									// Leaves the foreach at once, since lines was just modified.
									break;
								}
							}
						}
						polyline.TransformBy(Matrix3d.PlaneToWorld(plane));
						collection.Add(polyline);
						// Done when only non-curve pieces remain; otherwise the next pass starts
						// another chain from the next open edge.
						if (lines.Count == nonCurveCount)
						{
							done = true;
						}
					}
					if (nonCurveCount > 0 && lines.Count > 0)
					{
						foreach (object piece in lines)
						{
							Region region = piece as Region;
							if ((region != null))
							{
								// Nested regions from the explosion are converted recursively and
								// their polylines added to the same result.
								foreach (DBObject nestedCurve in Regions.ToPolyline(region))
								{
									collection.Add(nestedCurve);
								}
								lines.Remove(region);
								region.Dispose();
							}
						}
					}
					if (lines.Count == 0)
					{
						done = true;
					}
				}
			}
			return collection;
		}

		public static double BulgeFromCurve(Curve cv, bool clockwise)
		{
			double result = 0.0;
			Arc arc = cv as Arc;
			if ((arc != null))
			{
				double startAngle;
				if (arc.StartAngle > arc.EndAngle)
				{
					startAngle = arc.StartAngle - 2 * Math.PI;
				}
				else
				{
					startAngle = arc.StartAngle;
				}
				// Bulge is the tangent of a quarter of the swept angle. When StartAngle exceeds
				// EndAngle the sweep crosses zero, so 2π is taken off the start: start 3π/2 and
				// end π/2 sweep π, giving tan(π/4) = 1. Non-arcs give 0, and clockwise negates the
				// value for an arc walked end to start.
				result = Math.Tan((arc.EndAngle - startAngle) / 4.0);
				if (clockwise)
				{
					result = -result;
				}
			}
			return result;
		}

	}
}
