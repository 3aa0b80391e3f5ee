// A plain stand-in for the AutoCAD Civil 3D API (Autodesk.Civil.DatabaseServices: corridors, COGO points, point groups), used because the host cannot run here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices
{
    public enum CorridorBaselineType
    {
        AlignmentBaseline = 0,
        FeatureLineBaseline = 1
    }

    public class Corridor : Entity
    {
        public BaselineCollection Baselines { get; } = new BaselineCollection();
    }

    public class BaselineCollection : Collection<Baseline>
    {
    }

    public class BaseBaseline
    {
        internal BaseBaseline(ObjectId alignmentId, ObjectId profileId)
        {
            AlignmentId = alignmentId;
            ProfileId = profileId;
        }

        public ObjectId AlignmentId { get; }
        public ObjectId ProfileId { get; }
        public CorridorBaselineType BaselineType { get; set; } = CorridorBaselineType.AlignmentBaseline;

        // Station and offset on the alignment; Z the profile's elevation at that station plus the given one.
        public Point3d StationOffsetElevationToXYZ(Point3d point)
        {
            double x = 0;
            double y = 0;
            Drawing.Open<Alignment>(AlignmentId).PointLocation(point.X, point.Y, ref x, ref y);
            return new Point3d(x, y, Drawing.Open<Profile>(ProfileId).ElevationAt(point.X) + point.Z);
        }
    }

    public class Baseline : BaseBaseline
    {
        /// <summary>
        /// Public here, as are the other constructors of corridor data in this file, so these
        /// objects can be built directly. In Civil 3D, baselines are added through the corridor's
        /// baseline collection, and applied assemblies, links and feature lines are computed by the
        /// corridor rather than constructed by callers.
        /// </summary>
        public Baseline(string name, ObjectId alignmentId, ObjectId profileId) : base(alignmentId, profileId)
        {
            Name = name;
        }

        public string Name { get; }
        public BaselineRegionCollection BaselineRegions { get; } = new BaselineRegionCollection();
        public BaselineFeatureLines MainBaselineFeatureLines { get; } = new BaselineFeatureLines();
        public BaselineFeatureLinesCollection OffsetBaselineFeatureLinesCol { get; } = new BaselineFeatureLinesCollection();

        // The stations of its applied assemblies, in order.
        public double[] SortedStations()
        {
            return BaselineRegions.SelectMany(r => r.AppliedAssemblies).Select(a => a.Station).Distinct().OrderBy(s => s).ToArray();
        }
    }

    public class BaselineRegionCollection : Collection<BaselineRegion>
    {
    }

    public class BaselineRegion
    {
        public BaselineRegion(double startStation, double endStation)
        {
            StartStation = startStation;
            EndStation = endStation;
        }

        public double StartStation { get; }
        public double EndStation { get; }
        public AppliedAssemblyCollection AppliedAssemblies { get; } = new AppliedAssemblyCollection();
    }

    public class AppliedAssemblyCollection : Collection<AppliedAssembly>
    {
        public AppliedAssembly GetItemAt(double station)
        {
            AppliedAssembly assembly = this.FirstOrDefault(a => Math.Abs(a.Station - station) < 1e-6);
            if (assembly == null)
            {
                throw new ArgumentException("No assembly is applied at station " + station + ".");
            }
            return assembly;
        }
    }

    public class AppliedAssembly
    {
        public AppliedAssembly(double station)
        {
            Station = station;
        }

        public double Station { get; }
        public CalculatedLinkCollection Links { get; } = new CalculatedLinkCollection();
    }

    public class CalculatedLinkCollection : Collection<CalculatedLink>
    {
    }

    public class CalculatedLink
    {
        public CalculatedLink(CalculatedPoint start, CalculatedPoint end, params string[] codes)
        {
            CalculatedPoints = new CalculatedPointCollection { start, end };
            CorridorCodes = new CorridorCodeCollection();
            foreach (string code in codes)
            {
                CorridorCodes.Add(code);
            }
        }

        public CalculatedPointCollection CalculatedPoints { get; }
        public CorridorCodeCollection CorridorCodes { get; }
    }

    public class CalculatedPointCollection : Collection<CalculatedPoint>
    {
    }

    public class CorridorCodeCollection : Collection<string>
    {
    }

    public class AppliedSubassembly
    {
        public AppliedSubassembly(BaseBaseline baselineHookedTo)
        {
            BaselineHookedTo = baselineHookedTo;
        }

        public BaseBaseline BaselineHookedTo { get; }
    }

    public class CalculatedSubentity
    {
        internal CalculatedSubentity(AppliedSubassembly subassembly)
        {
            SubassemblyBelongedTo = subassembly;
        }

        public AppliedSubassembly SubassemblyBelongedTo { get; }
    }

    // Station, offset and elevation relative to the profile of the baseline it hangs on.
    public class CalculatedPoint : CalculatedSubentity
    {
        public CalculatedPoint(AppliedSubassembly subassembly, Point3d stationOffsetElevation) : base(subassembly)
        {
            StationOffsetElevationToBaseline = stationOffsetElevation;
        }

        public Point3d StationOffsetElevationToBaseline { get; }
    }

    public class BaselineFeatureLines
    {
        public FeatureLineCollectionMap FeatureLineCollectionMap { get; } = new FeatureLineCollectionMap();

        // The distinct codes of its feature lines.
        public string[] CodeNames()
        {
            return FeatureLineCollectionMap.SelectMany(c => c).Select(f => f.CodeName).Distinct().ToArray();
        }
    }

    public class BaselineFeatureLinesCollection : Collection<BaselineFeatureLines>
    {
        public string[] CodeNames()
        {
            return this.SelectMany(b => b.CodeNames()).Distinct().ToArray();
        }
    }

    public class FeatureLineCollectionMap : Collection<FeatureLineCollection>
    {
    }

    public class FeatureLineCollection : Collection<CorridorFeatureLine>
    {
    }

    public class CorridorFeatureLine
    {
        public CorridorFeatureLine(string codeName)
        {
            CodeName = codeName;
        }

        public string CodeName { get; }
        public FeatureLinePointCollection FeatureLinePoints { get; } = new FeatureLinePointCollection();
    }

    public class FeatureLinePointCollection : Collection<FeatureLinePoint>
    {
    }

    public class FeatureLinePoint
    {
        public FeatureLinePoint(double station, Point3d xyz)
        {
            Station = station;
            XYZ = xyz;
        }

        public double Station { get; }
        public Point3d XYZ { get; }
    }

    // A Civil 3D curve that InSide reads segment by segment.
    public class FeatureLine : SegmentedCurve
    {
        public void AddPoint(Point3d point)
        {
            AddPoint(point, 0);
        }
    }

    public class ParcelSegment : SegmentedCurve
    {
    }

    public class CogoPoint : Entity
    {
        internal CogoPoint(uint pointNumber, Point3d location)
        {
            PointNumber = pointNumber;
            Location = location;
            LabelLocation = location;
        }

        public uint PointNumber { get; }
        public Point3d Location { get; }
        public Point3d LabelLocation { get; set; }

        public void ResetLabelLocation()
        {
            LabelLocation = Location;
        }
    }

    public class CogoPointCollection
    {
        private readonly Database database;

        internal CogoPointCollection(Database database)
        {
            this.database = database;
        }

        public bool Contains(uint pointNumber)
        {
            return database.Objects<CogoPoint>().Any(p => p.PointNumber == pointNumber);
        }

        public ObjectId GetPointByPointNumber(uint pointNumber)
        {
            CogoPoint point = database.Objects<CogoPoint>().FirstOrDefault(p => p.PointNumber == pointNumber);
            if (point == null)
            {
                throw new ArgumentException("Point number " + pointNumber + " is not in the drawing.");
            }
            return point.ObjectId;
        }

        // Adds a point under the next free number.
        public ObjectId Add(Point3d location)
        {
            uint number = database.Objects<CogoPoint>().Select(p => p.PointNumber).DefaultIfEmpty(0u).Max() + 1;
            return Drawing.Append(database, new CogoPoint(number, location));
        }
    }

    public class PointGroup : DBObject
    {
        internal PointGroup(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class PointGroupCollection
    {
        private readonly Database database;
        private List<ObjectId> order = new List<ObjectId>();

        internal PointGroupCollection(Database database)
        {
            this.database = database;
        }

        public bool Contains(string groupName)
        {
            return order.Any(id => !id.IsErased && ((PointGroup)id.Object).Name == groupName);
        }

        public ObjectIdCollection DrawOrder
        {
            get { return new ObjectIdCollection(order.Where(id => !id.IsErased)); }
            set { order = value.ToList(); }
        }

        public ObjectId Add(string groupName)
        {
            if (Contains(groupName))
            {
                throw new ArgumentException("The point group " + groupName + " is already in the drawing.");
            }
            ObjectId id = database.Add(new PointGroup(groupName), ObjectId.Null);
            order.Add(id);
            return id;
        }
    }
}
