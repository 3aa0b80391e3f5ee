// A plain stand-in for the AutoCAD Civil 3D API (Autodesk.Civil.DatabaseServices: sites, alignments, profiles, views, sample lines, surfaces), used because the host cannot run here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Settings;

namespace Autodesk.Civil.DatabaseServices
{
    public enum AlignmentEntityType
    {
        Line = 257,
        Arc = 258,
        Spiral = 259
    }

    internal static class Drawing
    {
        // Puts an entity into the drawing's model space.
        internal static ObjectId Append(Database db, Entity entity)
        {
            BlockTable table = (BlockTable)db.BlockTableId.Object;
            return ((BlockTableRecord)table["*Model_Space"].Object).AppendEntity(entity);
        }

        internal static T Open<T>(ObjectId id) where T : DBObject
        {
            T obj = id.Object as T;
            if (obj == null || obj.IsErased)
            {
                throw new AutoCAD.Runtime.Exception("eInvalidInput");
            }
            return obj;
        }
    }

    public class Site : DBObject
    {
        private Site(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static ObjectId Create(CivilDocument document, string name)
        {
            if (document.Database.Objects<Site>().Any(s => s.Name == name))
            {
                throw new ArgumentException("The site name " + name + " is already used.");
            }
            return document.Database.Add(new Site(name), ObjectId.Null);
        }
    }

    public abstract class AlignmentEntity
    {
        internal AlignmentEntity(AlignmentEntityType type, int id, double start, double end)
        {
            EntityType = type;
            EntityId = id;
            StartStation = start;
            EndStation = end;
        }

        public AlignmentEntityType EntityType { get; }
        public int EntityId { get; }
        public double StartStation { get; }
        public double EndStation { get; }
    }

    public class AlignmentLine : AlignmentEntity
    {
        internal AlignmentLine(int id, double start, double end) : base(AlignmentEntityType.Line, id, start, end)
        {
        }
    }

    public class AlignmentArc : AlignmentEntity
    {
        internal AlignmentArc(int id, double start, double end, double radius, bool clockwise) : base(AlignmentEntityType.Arc, id, start, end)
        {
            Radius = radius;
            Clockwise = clockwise;
        }

        public double Radius { get; }
        public bool Clockwise { get; }
    }

    // Drawn as the chord between its ends.
    public class AlignmentSpiral : AlignmentEntity
    {
        internal AlignmentSpiral(int id, double start, double end) : base(AlignmentEntityType.Spiral, id, start, end)
        {
        }
    }

    public class AlignmentEntityCollection : IEnumerable<AlignmentEntity>
    {
        private readonly Alignment alignment;
        private readonly List<AlignmentEntityType> types = new List<AlignmentEntityType>();

        internal AlignmentEntityCollection(Alignment alignment)
        {
            this.alignment = alignment;
        }

        public int Count { get { return types.Count; } }

        public void AddFixedLine(Point3d startPoint, Point3d endPoint)
        {
            Add(AlignmentEntityType.Line, startPoint, endPoint, 0);
        }

        public void AddFixedCurve(Point3d startPoint, Point3d middlePoint, Point3d endPoint)
        {
            Add(AlignmentEntityType.Arc, startPoint, endPoint, Segment.BulgeThrough(startPoint, middlePoint, endPoint));
        }

        public void AddFixedSpiral(Point3d startPoint, Point3d endPoint)
        {
            Add(AlignmentEntityType.Spiral, startPoint, endPoint, 0);
        }

        private void Add(AlignmentEntityType type, Point3d start, Point3d end, double bulge)
        {
            if (types.Count > 0 && alignment.EndPoint.DistanceTo(start) > 1e-6)
            {
                throw new ArgumentException("An entity must start where the alignment ends.");
            }
            types.Add(type);
            alignment.Pieces.Add(new Segment(start, end, bulge));
        }

        public IEnumerator<AlignmentEntity> GetEnumerator()
        {
            double station = alignment.StartingStation;
            for (int i = 0; i < types.Count; i++)
            {
                Segment s = alignment.Pieces[i];
                double end = station + s.Length;
                if (types[i] == AlignmentEntityType.Arc)
                {
                    yield return new AlignmentArc(i + 1, station, end, s.Radius, s.Bulge < 0);
                }
                else if (types[i] == AlignmentEntityType.Spiral)
                {
                    yield return new AlignmentSpiral(i + 1, station, end);
                }
                else
                {
                    yield return new AlignmentLine(i + 1, station, end);
                }
                station = end;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class StationEquation
    {
        internal StationEquation(double rawStationBack, double stationAhead, StationEquationType type)
        {
            RawStationBack = rawStationBack;
            StationAhead = stationAhead;
            EquationType = type;
        }

        public double RawStationBack { get; }
        public double StationBack { get; internal set; }
        public double StationAhead { get; }
        public StationEquationType EquationType { get; }

        internal double Apply(double rawStation)
        {
            return StationAhead + (rawStation - RawStationBack) * (EquationType == StationEquationType.Increasing ? 1 : -1);
        }
    }

    public class StationEquationCollection : IEnumerable<StationEquation>
    {
        private readonly List<StationEquation> equations = new List<StationEquation>();

        public StationEquation Add(double rawStationBack, double stationAhead, StationEquationType equationType)
        {
            StationEquation equation = new StationEquation(rawStationBack, stationAhead, equationType);
            equation.StationBack = Station(rawStationBack);
            equations.Add(equation);
            equations.Sort((a, b) => a.RawStationBack.CompareTo(b.RawStationBack));
            return equation;
        }

        // The station that the equations give a raw station.
        internal double Station(double rawStation)
        {
            double station = rawStation;
            foreach (StationEquation equation in equations.Where(e => e.RawStationBack <= rawStation))
            {
                station = equation.Apply(rawStation);
            }
            return station;
        }

        public IEnumerator<StationEquation> GetEnumerator() { return equations.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Alignment : SegmentedCurve
    {
        public Alignment(string name)
        {
            Name = name;
            Entities = new AlignmentEntityCollection(this);
        }

        public string Name { get; set; }
        public string SiteName { get; set; } = "";
        public double StartingStation { get; set; }
        public double EndingStation { get { return StartingStation + Length2d; } }
        public AlignmentEntityCollection Entities { get; }
        public StationEquationCollection StationEquations { get; } = new StationEquationCollection();

        // Offset is positive to the right; a point beyond either end has no station.
        public void StationOffset(double easting, double northing, ref double station, ref double offset)
        {
            Point3d p = new Point3d(easting, northing, 0);
            Point3d on = GetClosestPointTo(p, Vector3d.ZAxis, false);
            double param = GetParameterAtPoint(on);
            Vector3d tangent = GetFirstDerivative(param);
            Vector3d toPoint = p - Segment.Flat(on);
            double along = tangent.X * toPoint.X + tangent.Y * toPoint.Y;
            if ((param <= 1e-9 && along < -1e-9) || (param >= EndParam - 1e-9 && along > 1e-9))
            {
                throw new AutoCAD.Runtime.Exception("ePointNotOnEntity");
            }
            station = StartingStation + GetDistAtPoint(on);
            double side = tangent.X * toPoint.Y - tangent.Y * toPoint.X;
            offset = (side > 0 ? -1 : 1) * Math.Sqrt(toPoint.X * toPoint.X + toPoint.Y * toPoint.Y);
        }

        public void PointLocation(double station, double offset, ref double easting, ref double northing)
        {
            if (station < StartingStation - 1e-9 || station > EndingStation + 1e-9)
            {
                throw new AutoCAD.Runtime.Exception("eOutOfRange");
            }
            double param = ParameterAtDistance(station - StartingStation);
            Point3d on = GetPointAtParameter(param);
            Vector3d tangent = GetFirstDerivative(param);
            double len = Math.Sqrt(tangent.X * tangent.X + tangent.Y * tangent.Y);
            easting = on.X + offset * tangent.Y / len;
            northing = on.Y - offset * tangent.X / len;
        }

        // The station after the equations, printed by the drawing's alignment station settings.
        public string GetStationStringWithEquations(double rawStation)
        {
            SettingsAlignment.SettingsStation settings = CivilApplication.Of(Database).Settings.GetSettings<SettingsAlignment>().Station;
            double station = StationEquations.Station(rawStation);
            int precision = settings.Precision.Value;
            if (settings.Format.Value == StationFormatType.Station)
            {
                return station.ToString("F" + precision, CultureInfo.InvariantCulture);
            }
            double hundreds = Math.Floor(Math.Abs(station) / 100);
            string rest = (Math.Abs(station) - hundreds * 100).ToString("00" + (precision > 0 ? "." + new string('0', precision) : ""), CultureInfo.InvariantCulture);
            return (station < 0 ? "-" : "") + hundreds.ToString(CultureInfo.InvariantCulture) + "+" + rest;
        }

        public ObjectIdCollection GetProfileIds()
        {
            return Database.Ids<Profile>(p => p.AlignmentId == ObjectId);
        }

        public ObjectIdCollection GetProfileViewIds()
        {
            return Database.Ids<ProfileView>(v => v.AlignmentId == ObjectId);
        }

        public ObjectIdCollection GetSampleLineGroupIds()
        {
            return Database.Ids<SampleLineGroup>(g => g.AlignmentId == ObjectId);
        }
    }

    public class ProfilePVI
    {
        internal ProfilePVI(double station, double elevation)
        {
            Station = station;
            Elevation = elevation;
        }

        public double Station { get; }
        public double Elevation { get; set; }
    }

    // PVIs in station order, at most one at a station.
    public class ProfilePVICollection : IEnumerable<ProfilePVI>
    {
        private readonly List<ProfilePVI> pvis = new List<ProfilePVI>();

        public int Count { get { return pvis.Count; } }

        public ProfilePVI this[int index] { get { return pvis[index]; } }

        public ProfilePVI AddPVI(double station, double elevation)
        {
            if (At(station) != null)
            {
                throw new ArgumentException("A PVI already stands at station " + station + ".");
            }
            ProfilePVI pvi = new ProfilePVI(station, elevation);
            pvis.Add(pvi);
            pvis.Sort((a, b) => a.Station.CompareTo(b.Station));
            return pvi;
        }

        public void Remove(ProfilePVI pvi)
        {
            pvis.Remove(pvi);
        }

        public void RemoveAt(double station, double elevation)
        {
            ProfilePVI pvi = At(station);
            if (pvi == null)
            {
                throw new ArgumentException("No PVI stands at station " + station + ".");
            }
            pvis.Remove(pvi);
        }

        private ProfilePVI At(double station)
        {
            return pvis.FirstOrDefault(p => Math.Abs(p.Station - station) < 1e-6);
        }

        public IEnumerator<ProfilePVI> GetEnumerator() { return pvis.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Profile : Entity
    {
        private Profile(string name, ObjectId alignmentId)
        {
            Name = name;
            AlignmentId = alignmentId;
        }

        public string Name { get; set; }
        public ObjectId AlignmentId { get; }
        public double Offset { get; private set; }
        public ProfilePVICollection PVIs { get; } = new ProfilePVICollection();

        // Straight between PVIs.
        public double ElevationAt(double station)
        {
            for (int i = 0; i + 1 < PVIs.Count; i++)
            {
                ProfilePVI a = PVIs[i];
                ProfilePVI b = PVIs[i + 1];
                if (a.Station - 1e-9 <= station && station <= b.Station + 1e-9)
                {
                    return a.Elevation + (b.Elevation - a.Elevation) * (station - a.Station) / (b.Station - a.Station);
                }
            }
            if (PVIs.Count == 1 && Math.Abs(PVIs[0].Station - station) < 1e-9)
            {
                return PVIs[0].Elevation;
            }
            throw new AutoCAD.Runtime.Exception("eOutOfRange");
        }

        private static Alignment FindAlignment(CivilDocument document, string alignmentName)
        {
            Alignment alignment = document.Database.Objects<Alignment>().FirstOrDefault(a => a.Name == alignmentName);
            if (alignment == null)
            {
                throw new ArgumentException("No alignment " + alignmentName + ".");
            }
            return alignment;
        }

        public static ObjectId CreateByLayout(string profileName, CivilDocument document, string alignmentName,
            string layerName, string styleName, string labelSetName)
        {
            Alignment alignment = FindAlignment(document, alignmentName);
            // styleName and labelSetName are ignored in this stub, whereas Civil 3D applies the
            // named profile style and label set to the new profile.
            return Drawing.Append(document.Database, new Profile(profileName, alignment.ObjectId) { Layer = layerName });
        }

        // The surface's elevations at the offset: at the start and end stations and at each alignment entity's start between them.
        public static ObjectId CreateFromSurface(string profileName, CivilDocument document, string alignmentName, string surfaceName,
            string layerName, string styleName, string labelSetName, double offset, double startStation, double endStation)
        {
            Alignment alignment = FindAlignment(document, alignmentName);
            TinSurface surface = document.Database.Objects<TinSurface>().FirstOrDefault(s => s.Name == surfaceName);
            if (surface == null)
            {
                throw new ArgumentException("No surface " + surfaceName + ".");
            }
            Profile profile = new Profile(profileName, alignment.ObjectId) { Layer = layerName, Offset = offset };
            List<double> stations = new List<double> { startStation };
            stations.AddRange(alignment.Entities.Select(e => e.StartStation).Where(s => startStation < s && s < endStation));
            stations.Add(endStation);
            foreach (double station in stations)
            {
                double x = 0;
                double y = 0;
                alignment.PointLocation(station, offset, ref x, ref y);
                profile.PVIs.AddPVI(station, surface.FindElevationAtXY(x, y));
            }
            return Drawing.Append(document.Database, profile);
        }
    }

    // The plainest surface: a set of points, the elevation at a place being that of the nearest one.
    public class TinSurface : Entity
    {
        private readonly List<Point3d> points = new List<Point3d>();

        public TinSurface(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public void AddVertex(Point3d location)
        {
            points.Add(location);
        }

        public double FindElevationAtXY(double x, double y)
        {
            if (points.Count == 0)
            {
                throw new AutoCAD.Runtime.Exception("ePointNotOnEntity");
            }
            Point3d p = new Point3d(x, y, 0);
            return points.OrderBy(v => Segment.Flat(v).DistanceTo(p)).First().Z;
        }
    }

    public class ProfileViewSplitData
    {
        internal ProfileViewSplitData(double splitStation, double adjustedDatum)
        {
            SplitStation = splitStation;
            AdjustedDatum = adjustedDatum;
        }

        public double SplitStation { get; }
        public double AdjustedDatum { get; }
    }

    public class ProfileViewSplitDataCollection : IEnumerable<ProfileViewSplitData>
    {
        private readonly List<ProfileViewSplitData> lines = new List<ProfileViewSplitData>();

        public int Count { get { return lines.Count; } }

        public void Add(double splitStation, double adjustedDatum)
        {
            lines.Add(new ProfileViewSplitData(splitStation, adjustedDatum));
        }

        public IEnumerator<ProfileViewSplitData> GetEnumerator() { return lines.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    // Drawn with StationStart and ElevationMin at Location, one unit a station and VerticalScale units a unit of elevation.
    public class ProfileView : Entity
    {
        public ProfileView(string name, ObjectId alignmentId, Point3d location)
        {
            Name = name;
            AlignmentId = alignmentId;
            Location = location;
        }

        public string Name { get; set; }
        public ObjectId AlignmentId { get; }
        public Point3d Location { get; set; }
        public double VerticalScale { get; set; } = 1.0;
        public double StationStart { get; set; }
        public double StationEnd { get; set; }
        public double ElevationMin { get; set; }
        public double ElevationMax { get; set; }
        public ProfileViewSplitDataCollection SplitDataLines { get; } = new ProfileViewSplitDataCollection();

        public void FindStationAndElevationAtXY(double x, double y, ref double station, ref double elevation)
        {
            station = StationStart + (x - Location.X);
            elevation = ElevationMin + (y - Location.Y) / VerticalScale;
        }

        public void FindXYAtStationAndElevation(double station, double elevation, ref double x, ref double y)
        {
            x = Location.X + (station - StationStart);
            y = Location.Y + (elevation - ElevationMin) * VerticalScale;
        }
    }

    // The range is the user's once automatic is off, and the minimum never goes above the maximum.
    public class SectionView : Entity
    {
        private double elevationMin;
        private double elevationMax;

        public SectionView(double elevationMin, double elevationMax)
        {
            this.elevationMin = elevationMin;
            this.elevationMax = elevationMax;
        }

        public bool IsElevationRangeAutomatic { get; set; } = true;

        public double ElevationMin
        {
            get { return elevationMin; }
            set { CheckRange(value <= elevationMax); elevationMin = value; }
        }

        public double ElevationMax
        {
            get { return elevationMax; }
            set { CheckRange(elevationMin <= value); elevationMax = value; }
        }

        private void CheckRange(bool ok)
        {
            if (IsElevationRangeAutomatic || !ok)
            {
                throw new ArgumentException("The section view's elevation range cannot be set so.");
            }
        }
    }

    public class SampleLineGroup : Entity
    {
        public SampleLineGroup(string name, ObjectId alignmentId)
        {
            Name = name;
            AlignmentId = alignmentId;
        }

        public string Name { get; }
        internal ObjectId AlignmentId { get; }
    }

    public class SampleLine : Entity
    {
        private SampleLine(string name, ObjectId groupId)
        {
            Name = name;
            GroupId = groupId;
        }

        public string Name { get; }
        public ObjectId GroupId { get; }

        public static ObjectId Create(string sampleLineName, ObjectId groupId, Point2dCollection points)
        {
            // The points argument is ignored in this stub, whereas Civil 3D builds the sample line
            // through those points; here only the name and group are kept.
            SampleLineGroup group = Drawing.Open<SampleLineGroup>(groupId);
            return Drawing.Append(group.Database, new SampleLine(sampleLineName, groupId));
        }
    }
}
