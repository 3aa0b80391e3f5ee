/*
 * Tests the object helpers that add, find by handle, move and erase, plus the pick analysis of
 * SMTools.InSide and SMPoints.OSnap, against named entities of the sample drawing. InSide turns a
 * nested pick result into an object array. A line gives its kind and two end points, and an arc
 * gives its kind, two angles, radius and center. A circle gives its kind, 0.0, null, radius and
 * center, and a block reference or a cancelled prompt gives NOT. Nested picks carry a block
 * transform and container ids, and the expected results are the picked geometry mapped through
 * that transform.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Xunit;
using VellaVo.C3DTools.Example;

namespace VellaVo.C3DTools.Tests
{
    // Helpers 12 (objects) and 15 (pick analysis), and SMPoints.OSnap.
    public class CurveTests : DrawingTest
    {
        /// <summary>
        /// A top-level pick: no transform and no containers.
        /// </summary>
        private static object[] Pick(string name, double x, double y)
        {
            return Pick(SampleDrawing.Id(name), new Point3d(x, y, 0), Matrix3d.Identity, new ObjectId[0]);
        }

        /// <summary>
        /// Wraps the id, pick point, transform and container chain in an OK nested pick result and
        /// hands it to InSide.
        /// </summary>
        private static object[] Pick(ObjectId id, Point3d point, Matrix3d transform, ObjectId[] containers)
        {
            return SMTools.InSide(new PromptNestedEntityResult(PromptStatus.OK, point, transform, containers, id));
        }

        // A polyline's first vertex is the object added right after it.
        private static ObjectId FirstVertexOf(string name)
        {
            // Handles are shown in hexadecimal, so value + 1 is formatted with X; a polyline with
            // handle 2A would give 2B.
            return SMTools.HandleToObjectId((SampleDrawing.Id(name).Handle.Value + 1).ToString("X"));
        }

        /// <summary>
        /// Only X and Y are compared, to 9 decimals, so a Z from a 3D source does not fail the
        /// check.
        /// </summary>
        private static void AssertPoint(double x, double y, object point)
        {
            Point3d p = (Point3d)point;
            Assert.Equal(x, p.X, 9);
            Assert.Equal(y, p.Y, 9);
        }

        [Fact]
        public void ObjectsAreAddedFoundMovedAndErased()
        {
            ObjectId id = SMObjects.addEntityToCurrentDatabase(new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0)));
            string handle = id.Handle.ToString();
            Assert.Equal(id, SMTools.HandleToObjectId(handle));
            // Move shifts by the vector from the first point to the second, so the line end
            // (1,0,0) becomes (6,5,0); on a polyline a Z shift shows up as its Elevation.
            Assert.True(SMTools.Move(id, new Point3d(0, 0, 0), new Point3d(5, 5, 0)));
            Assert.Equal(new Point3d(6, 5, 0), Open<Line>(id).EndPoint);
            Assert.True(SMTools.Move(SampleDrawing.Id("PL1"), new Point3d(0, 0, 0), new Point3d(0, 0, 5)));
            Assert.Equal(5, Open<Polyline>("PL1").Elevation);
            // Once erased, the handle no longer resolves, and a second erase by handle or by id
            // returns false, as an unknown handle does.
            Assert.True(SMTools.Erase(handle));
            Assert.True(id.IsErased);
            Assert.Equal(ObjectId.Null, SMTools.HandleToObjectId(handle));
            Assert.False(SMTools.Erase(handle));
            Assert.False(SMTools.Erase(id));
            Assert.True(SMTools.Erase(SampleDrawing.Id("L1")));
            Assert.False(SMTools.Erase("FFFFF"));
            Assert.Equal(ObjectId.Null, SMTools.HandleToObjectId("FFFFF"));
            Assert.False(SMTools.Move(ObjectId.Null, new Point3d(), new Point3d(1, 0, 0)));
        }

        [Fact]
        public void PicksOfEachKindGiveTheirLineOrArc()
        {
            // A1 is centered at (40,−50) with radius 10; the pick at (50,−50) gives angles 0 and
            // π/2.
            object[] arc = Pick("A1", 50, -50);
            Assert.Equal(new object[] { "ARC", 0.0, Math.PI / 2, 10.0, new Point3d(40, -50, 0) }, arc);

            object[] line = Pick("L1", 10, -50);
            Assert.Equal("LINE", line[0]);
            AssertPoint(0, -50, line[1]);
            AssertPoint(20, -50, line[2]);

            object[] circle = Pick("C1", 75, -50);
            Assert.Equal(new object[] { "CIRCLE", 0.0, null, 5.0, new Point3d(70, -50, 0) }, circle);

            // On a polyline the picked segment decides the result: near y = −80 it is the straight
            // segment ending at (20,−80), near y = −91 a bulged segment, returned as an arc of
            // radius 10 about (30,−80) with angles π and 0.
            object[] straight = Pick("PL1", 10, -79);
            Assert.Equal("LINE", straight[0]);
            AssertPoint(20, -80, straight[2]);

            object[] bulged = Pick("PL1", 30, -91);
            Assert.Equal("ARC", bulged[0]);
            Assert.Equal(Math.PI, (double)bulged[1], 9);
            Assert.Equal(0, (double)bulged[2], 9);
            Assert.Equal(10, (double)bulged[3], 9);
            AssertPoint(30, -80, bulged[4]);
        }

        [Fact]
        public void PicksOfVerticesLeadersAndCivilCurvesGiveTheirSegment()
        {
            // Picking a vertex gives the segment of its polyline; a 3D polyline segment keeps its
            // Z values and has null radius and center.
            object[] v2 = Pick(FirstVertexOf("P2D1"), new Point3d(50, -80, 0), Matrix3d.Identity, new ObjectId[0]);
            Assert.Equal("LINE", v2[0]);
            AssertPoint(70, -80, v2[2]);

            object[] v3 = Pick(FirstVertexOf("P3D1"), new Point3d(80, -80, 0), Matrix3d.Identity, new ObjectId[0]);
            Assert.Equal(new object[] { "LINE", new Point3d(80, -80, 1), new Point3d(100, -80, 2), null, null }, v3);

            object[] leader = Pick("LD1", 5, -105);
            Assert.Equal("LINE", leader[0]);
            AssertPoint(10, -110, leader[2]);

            object[] featureLine = Pick("FL1", 40, -110);
            Assert.Equal("LINE", featureLine[0]);
            AssertPoint(40, -100, featureLine[1]);
            AssertPoint(40, -120, featureLine[2]);

            // An alignment pick yields the part under the point: the Main Road arc of radius 50
            // about (100,50), or its tangent from (0,0,0) to (100,0,0).
            object[] alignment = Pick("Main Road", 130, 10);
            Assert.Equal("ARC", alignment[0]);
            Assert.Equal(50, (double)alignment[3], 6);
            AssertPoint(100, 50, alignment[4]);

            Assert.Equal(new object[] { "LINE", new Point3d(0, 0, 0), new Point3d(100, 0, 0), null, null }, Pick("Main Road", 50, 3));

            Assert.Equal("NOT", Pick("B1", 100, -100)[0]);
            Assert.Equal("NOT", SMTools.InSide(new PromptNestedEntityResult(PromptStatus.Cancel, new Point3d(), Matrix3d.Identity, new ObjectId[0], SampleDrawing.Id("L1")))[0]);
        }

        [Fact]
        public void NestedPicksAreMovedByTheirBlock()
        {
            ObjectId[] block = { SampleDrawing.Id("B1") };
            // Scaling by 2 about the origin doubles coordinates and radii, so L1 from (0,−50) to
            // (20,−50) comes back as (0,−100) to (40,−100), and C1's radius 5 becomes 10.
            Matrix3d twice = Matrix3d.Scaling(2, new Point3d(0, 0, 0));

            object[] line = Pick(SampleDrawing.Id("L1"), new Point3d(20, -100, 0), twice, block);
            AssertPoint(0, -100, line[1]);
            AssertPoint(40, -100, line[2]);

            object[] circle = Pick(SampleDrawing.Id("C1"), new Point3d(150, -100, 0), twice, block);
            Assert.Equal(10.0, circle[3]);
            AssertPoint(140, -100, circle[4]);

            // A displacement of +10 in Y moves the arc center (40,−50) to (40,−40) and keeps the
            // radius, while the scaling doubles the radius to 20.
            object[] arc = Pick(SampleDrawing.Id("A1"), new Point3d(100, -100, 0), Matrix3d.Displacement(new Vector3d(0, 10, 0)), block);
            AssertPoint(40, -40, arc[4]);
            Assert.Equal(20, (double)Pick(SampleDrawing.Id("A1"), new Point3d(100, -100, 0), twice, block)[3], 9);

            // The bulged segment's center (30,−80) and radius 10 become (60,−160) and 20 under the
            // scaling.
            object[] bulged = Pick(SampleDrawing.Id("PL1"), new Point3d(60, -180, 0), twice, block);
            Assert.Equal("ARC", bulged[0]);
            AssertPoint(60, -160, bulged[4]);
            Assert.Equal(20, (double)bulged[3], 9);
        }

        [Fact]
        public void OSnapSnapsNearObjectsAndElseGivesThePointBack()
        {
            // Snap modes work with or without the leading underscore, snapping to the nearby L1
            // end or midpoint or to the C1 center.
            Assert.Equal(new Point3d(20, -50, 0), SMPoints.OSnap(new Point3d(19.5, -50.2, 0), "_end"));
            Assert.Equal(new Point3d(10, -50, 0), SMPoints.OSnap(new Point3d(9, -50.5, 0), "mid"));
            Assert.Equal(new Point3d(70, -50, 0), SMPoints.OSnap(new Point3d(75.2, -50, 0), "_cen"));
            // The 3D polyline end keeps its Z of 2 although the input point is at Z 0; with
            // nothing in range the input point comes back unchanged.
            Assert.Equal(new Point3d(100, -80, 2), SMPoints.OSnap(new Point3d(100, -80, 0), "_end"));
            Assert.Equal(new Point3d(500, 500, 0), SMPoints.OSnap(new Point3d(500, 500, 0), "_end"));
        }
    }
}
