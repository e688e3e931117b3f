/*
 * Editor helpers that zoom the view and write values to the command line or a message box.
 * ZoomToEntity reads an entity's extents, converts them to the current UCS and passes them with
 * their center to the private Zoom. Zoom builds the display transform from the current view, sizes
 * and recenters the view, and applies it with SetCurrentView. WriteLine and Princ format a value
 * according to its exact runtime type. The static notdevelop flag silences Msg and Princ.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using System.Linq;
using System.Xml.Linq;
using wf = System.Windows.Forms;

namespace lorlaVik
{
    public class EDs
    {
        /// <summary>
        /// Evaluated once during static initialization as the negation of Regs.GetTrueFalse for the
        /// Developed entry. While it is true, Msg and Princ return without output, and later
        /// changes are not picked up.
        /// </summary>
        private static bool notdevelop = !Regs.GetTrueFalse("", "Developed", false);
        /// <summary>
        /// When pMin and pMax are both zero, the drawing extents are used. A nonzero pCenter keeps
        /// the current view size and moves the view to that center. dFactor scales the final width
        /// and height, and zero leaves the size unchanged.
        /// </summary>
        private static void Zoom(Point3d pMin,Point3d pMax,  Point3d pCenter, double dFactor)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // CVPORT 1 is a layout's paper space viewport, so only that case falls back to paper
            // space extents. Any other active viewport in a layout uses model extents.
            Int32 actView = Convert.ToInt32(Application.GetSystemVariable("CVPORT"));
            if (db.TileMode == true)
            {
                if (pMin.Equals(new Point3d()))
                    if (pMax.Equals(new Point3d()))
                    {
                        pMin = db.Extmin;
                        pMax = db.Extmax;
                    }
            }
            //Paperspace Viewport
            else if (actView == 1)
            {
                if (pMin.Equals(new Point3d()))
                    if (pMax.Equals(new Point3d()))
                    {
                        pMin = db.Pextmin;
                        pMax = db.Pextmax;
                    }
            }
            //Modelspace Paper
            else
            {
                if (pMin.Equals(new Point3d()))
                    if (pMax.Equals(new Point3d()))
                    {
                        pMin = db.Extmin;
                        pMax = db.Extmax;
                    }
            }
            // Transaction >
            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                // We need the current view to work out the current screen extents...
                using (var acView = doc.Editor.GetCurrentView())
                {
                    Extents3d eExtents;
                    // View Matrix will take from DCS to world coordinates...
                    Matrix3d matWCS2DCS;
                    matWCS2DCS = Matrix3d.PlaneToWorld(acView.ViewDirection);
                    matWCS2DCS = Matrix3d.Displacement(acView.Target - Point3d.Origin) * matWCS2DCS;
                    matWCS2DCS = Matrix3d.Rotation(-acView.ViewTwist, acView.ViewDirection, acView.Target) * matWCS2DCS;
                    // A nonzero center replaces pMin and pMax with a window the size of the
                    // current view, centered on it.
                    if (pCenter.DistanceTo(new Point3d()) != 0)
                    {
                        pMin = new Point3d(pCenter.X - (acView.Width / 2), pCenter.Y - (acView.Height / 2), 0);
                        pMax = new Point3d((acView.Width / 2) + pCenter.X, (acView.Height / 2) + pCenter.Y, 0);
                    }
                    // Taking the corners from a line's Bounds orders them, so pMin and pMax may be
                    // given in either order.
                    using (Line line = new Line(pMin, pMax))
                    {
                        eExtents = new Extents3d(line.Bounds.Value.MinPoint,line.Bounds.Value.MaxPoint);
                    }
                    double viewRatio;
                    viewRatio = (acView.Width / acView.Height);
                    // The composed matrix maps display coordinates to world coordinates. Inverting
                    // it expresses the extents in display coordinates, where the view width and
                    // height are measured.
                    matWCS2DCS = matWCS2DCS.Inverse();
                    eExtents.TransformBy(matWCS2DCS);
                    double width, height;
                    Point2d new_centerPt;
                    if (pCenter.DistanceTo(new Point3d()) != 0)
                    {
                        width = acView.Width;
                        height = acView.Height;
                        // The center is converted into display coordinates only when dFactor is
                        // zero; otherwise it is used as given.
                        if (dFactor == 0)
                        {
                            pCenter = pCenter.TransformBy(matWCS2DCS);
                        }
                        new_centerPt = new Point2d(pCenter.X, pCenter.Y);
                    }
                    else
                    { 
                        width = (eExtents.MaxPoint.X - eExtents.MinPoint.X); 
                        height = (eExtents.MaxPoint.Y - eExtents.MinPoint.Y); 
                        new_centerPt = new Point2d(((eExtents.MaxPoint.X + eExtents.MinPoint.X) * 0.5), ((eExtents.MaxPoint.Y + eExtents.MinPoint.Y) * 0.5));
                    }
                    // Work out if we are using X or Y...
                    if (width > (height * viewRatio)) height = (width / viewRatio);
                    // The aspect correction above widens the height to match the view: a 2:1 view
                    // with extents 10 wide by 3 high gets height 5, since 10 > 6. The size is
                    // applied only for a nonzero dFactor; for example, 1.0302 leaves about a 3
                    // percent margin. With dFactor 0, only the center moves.
                    if (dFactor != 0)
                    {
                        acView.Height = height * dFactor;
                        acView.Width = width * dFactor;
                    }

                    // CenterPoint is in display coordinates, matching the transformed extents.
                    acView.CenterPoint = new_centerPt;
                    // Update the display...
                    doc.Editor.SetCurrentView(acView);

                } // View

                // Commit the changes (we didn't change anything, but putting this here is harmless)...
                acTrans.Commit();

            } // Transaction <
        }//Zoom

        /// <summary>
        /// Always returns true and passes the entity's extents back through ext in UCS coordinates.
        /// The computed center is nonzero unless the extents are centered on the origin. So Zoom
        /// usually takes its center branch, where the current view size is scaled by 1.0302 and the
        /// extents only fix the center.
        /// </summary>
        public static bool ZoomToEntity(ObjectId m_objId, ref Extents3d ext, bool zoomto = false)
        {
            Document curDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = curDoc.Database;
            Editor ed = curDoc.Editor;

            Transaction trans = db.TransactionManager.StartTransaction();
            using (trans)
            {
                Entity ent = (Entity)trans.GetObject(m_objId, OpenMode.ForRead);
                ext = ent.GeometricExtents;
                trans.Commit();
            }
            // Applying the inverted UCS matrix maps the world extents into UCS coordinates. The
            // center keeps Z at 0.
            ext.TransformBy(ed.CurrentUserCoordinateSystem.Inverse());
            Point3d center = new Point3d((ext.MinPoint.X + ext.MaxPoint.X) * 0.5, (ext.MinPoint.Y + ext.MaxPoint.Y) * 0.5, 0);
            
            Zoom(ext.MinPoint, ext.MaxPoint, center, 1.0302);

            return true;
        }


        /// <summary>
        /// Dispatches on the exact runtime type, so a boxed Point3d, int, double or string gets its
        /// own formatting. Points show only X and Y, and a nonempty name prefixes each line as
        /// "name: ". Unlike Princ, it always writes.
        /// </summary>
        public static void WriteLine(object o, string name = "")
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            if (o.GetType() == typeof(Point3d))
            {
                Point3d p1 = (Point3d)o;
                ed.WriteMessage("\n" + (name != "" ? name + ": " : "") + Sysvar.Luprec(p1.X, -1) + "," + Sysvar.Luprec(p1.Y, -1));
                return;
            }
            else if (o.GetType() == typeof(Point3dCollection))
            {
                // Each point of the collection gets its own line with the same prefix.
                Point3dCollection po = (Point3dCollection)o;
                if (po != null)
                    foreach (Point3d p1 in po)
                    {
                        ed.WriteMessage("\n" + (name != "" ? name + ": " : "") + Sysvar.Luprec(p1.X, -1) + "," + Sysvar.Luprec(p1.Y, -1));
                    }
            }
            else if (o.GetType() == typeof(int))
            {
                int i = (int)o;
                ed.WriteMessage("\n" + (name != "" ? name + ": " : "") + i.ToString());
                return;
            }
            else if (o.GetType() == typeof(double))
            {
                double d = (double)o;
                ed.WriteMessage("\n" + (name != "" ? name + ": " : "") + Sysvar.Luprec(d, -1));
                return;
            }
            else if (o.GetType() == typeof(string))
            {
                string s = (string)o;
                ed.WriteMessage("\n" + (name != "" ? name + ": " : "") + s);
                return;
            }
            else
                ed.WriteMessage("\n" + (name != "" ? name + ": " : "") + o.ToString() + " (UnKnown Type)");
        }

        /// <summary>
        /// Shows a message box with the result of Utils.GetMemberName, then "=" and the value's
        /// text, unless notdevelop is set.
        /// </summary>
        public static void Msg(object o)
        {
            if (notdevelop) return;
            wf.MessageBox.Show(Utils.GetMemberName(() => o) + "=" + o.ToString());
        }

        /// <summary>
        /// Same dispatch as WriteLine, but points also print Z, and nothing is written outside
        /// development mode.
        /// </summary>
        public static void Princ(object o, string name = "")
        {
            if (notdevelop) return;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            if (o.GetType() == typeof(Point3d))
            {
                Point3d p1 = (Point3d)o;
                ed.WriteMessage("\n" + (name != "" ? name + ": " : "") + Sysvar.Luprec(p1.X, -1) + "," + Sysvar.Luprec(p1.Y, -1) + "," + Sysvar.Luprec(p1.Z, -1));
                return;
            }
            else if (o.GetType() == typeof(Point3dCollection))
            {
                Point3dCollection po = (Point3dCollection)o;
                if (po != null)
                    foreach (Point3d p1 in po)
                    {
                        ed.WriteMessage("\n" + (name != "" ? name + ": " : "") + Sysvar.Luprec(p1.X, -1) + "," + Sysvar.Luprec(p1.Y, -1) + "," + Sysvar.Luprec(p1.Z, -1));
                    }
            }
            else if (o.GetType() == typeof(int))
            {
                int i = (int)o;
                ed.WriteMessage("\n" + (name != "" ? name + ": " : "") + i.ToString());
                return;
            }
            else if (o.GetType() == typeof(double))
            {
                double d = (double)o;
                ed.WriteMessage("\n" + (name != "" ? name + ": " : "") + Sysvar.Luprec(d, -1));
                return;
            }
            else if (o.GetType() == typeof(string))
            {
                string s = (string)o;
                ed.WriteMessage("\n" + (name != "" ? name + ": " : "") + s);
                return;
            }
            else
                ed.WriteMessage("\n" + (name != "" ? name + ": " : "") + o.ToString() + " (UnKnown Type)");
        }
    }
}
