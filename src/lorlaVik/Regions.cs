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
			// Any failure while converting the hatch yields null instead of an exception.
			Region r = null;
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
			// Each curve becomes a region on its own, and all are united into the first one.
			// Returns null when no curve gives a region, including for an empty collection.
			Region region = null;
			foreach (object obj in dbs_Curve)
			{
				Region region2 = FromCurve(obj as Curve);
				if ((region2 != null))
				{
					if ((region == null))
					{
						region = region2;
					}
					else
					{
						region.BooleanOperation(BooleanOperationType.BoolUnite, region2);
						region2.Dispose();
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
				DBObjectCollection dBObjectCollection = new DBObjectCollection();
				Polyline polyline = curve as Polyline;
				if ((polyline != null))
				{
					// Closes the caller's polyline in place so that it can bound a region.
					polyline.Closed = true;
				}
				dBObjectCollection.Add(curve);
				DBObjectCollection collection = Region.CreateFromCurves(dBObjectCollection);
				if (collection.Count > 0)
				{
					// Only the first region created is returned. Errors are written out and give
					// null.
					region = (collection[0] as Region);
				}
			}
			catch (Exception ex)
			{
				EDs.WriteLine(ex.Message, "");
			}
			return region;
		}

		public static Curve ToPolylineSingle(Region reg)
        {
			// Assumes the region yields at least one curve. Only the first is returned.
			return ToPolyline(reg)[0] as Curve;
        }
		public static DBObjectCollection ToPolyline(Region reg)
		{
			DBObjectCollection collection = new DBObjectCollection();
			DBObjectCollection lines = new DBObjectCollection();
			reg.Explode(lines);
			// Vertices are taken in 2D on a plane through the origin with the region's normal,
			// then mapped back to world coordinates.
			Plane plane = new Plane(new Point3d(0.0, 0.0, 0.0), reg.Normal);
			using (plane)
			{
				bool flag = false;
				while (!flag && lines.Count > 0)
				{
					int num = 0;
					int num2 = 0;
					int num3 = -1;
					for (int i = 0; i < lines.Count; i++)
					{
						Curve curve = lines[i] as Curve;
						if ((curve == null))
						{
							// Non-curve pieces, such as nested regions, are counted so that
							// chaining stops once only they remain.
							num2++;
						}
						else if (curve.Closed)
						{
							// Closed curves go to the result as they are and are not disposed.
							collection.Add(curve);
							lines.Remove(curve);
							i--;
						}
						else
						{
							num++;
							if (num3 == -1)
							{
								num3 = i;
							}
						}
					}
					if (num3 >= 0)
					{
						Curve curve = (Curve)lines[num3];
						Polyline polyline = new Polyline();
						polyline.SetPropertiesFrom(reg);
						// The first segment's bulge sits on its start vertex. Later bulges are set
						// on the previous vertex and negated when a segment is walked from end to
						// start.
						polyline.AddVertexAt(polyline.NumberOfVertices, curve.StartPoint.Convert2d(plane), Regions.BulgeFromCurve(curve, false), 0.0, 0.0);
						polyline.AddVertexAt(polyline.NumberOfVertices, curve.EndPoint.Convert2d(plane), 0.0, 0.0, 0.0);
						lines.Remove(curve);
						Point3d endPoint = curve.EndPoint;
						curve.Dispose();
						// Stops when a pass connects nothing, so a gap in the outline ends this
						// polyline instead of looping.
						int num4 = lines.Count + 1;
						while (lines.Count > num2 && lines.Count < num4)
						{
							num4 = lines.Count;
							foreach (object obj in lines)
							{
								DBObject dbobject = (DBObject)obj;
								Curve curve2 = dbobject as Curve;
								if ((curve2 == null))
								{
									continue;
								}
								if (curve2.StartPoint == endPoint || curve2.EndPoint == endPoint)
								{
									double num5 = Regions.BulgeFromCurve(curve2, curve2.EndPoint == endPoint);
									if (num5 != 0.0)
									{
										polyline.SetBulgeAt(polyline.NumberOfVertices - 1, num5);
									}
									if (curve2.StartPoint == endPoint)
									{
										endPoint = curve2.EndPoint;
									}
									else
									{
										endPoint = curve2.StartPoint;
									}
									polyline.AddVertexAt(polyline.NumberOfVertices, endPoint.Convert2d(plane), 0.0, 0.0, 0.0);
									lines.Remove(dbobject);
									dbobject.Dispose();
									break;
								}
							}
						}
						polyline.TransformBy(Matrix3d.PlaneToWorld(plane));
						collection.Add(polyline);
						if (lines.Count == num2)
						{
							flag = true;
						}
					}
					if (num2 > 0 && lines.Count > 0)
					{
						foreach (object obj2 in lines)
						{
							Region region = obj2 as Region;
							if ((region != null))
							{
								// Nested regions are converted recursively and their polylines
								// added.
								foreach (object obj3 in Regions.ToPolyline(region))
								{
									DBObject dbobject2 = (DBObject)obj3;
									collection.Add(dbobject2);
								}
								lines.Remove(region);
								region.Dispose();
							}
						}
					}
					if (lines.Count == 0)
					{
						flag = true;
					}
				}
			}
			return collection;
		}

		public static double BulgeFromCurve(Curve cv, bool clockwise)
		{
			// Bulge is tan(sweep / 4), and non-arcs give 0. An arc from 0 to π/2 gives about
			// 0.414. A start angle past the end angle wraps through zero by subtracting 2π first,
			// so 3π/2 to π/2 sweeps π and gives 1.
			double result = 0.0;
			Arc arc = cv as Arc;
			if ((arc != null))
			{
				double num;
				if (arc.StartAngle > arc.EndAngle)
				{
					num = arc.StartAngle - 6.283185307179586;
				}
				else
				{
					num = arc.StartAngle;
				}
				result = Math.Tan((arc.EndAngle - num) / 4.0);
				if (clockwise)
				{
					result = -result;
				}
			}
			return result;
		}

	}
}
