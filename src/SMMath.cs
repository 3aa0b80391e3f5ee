/*
 * Angle, rounding and arc geometry helpers, with all angles in radians. NormR brings angles into
 * [0, 2π), AATR measures counterclockwise sweeps, and RTRnd rounds angles by the AUPREC setting;
 * the arc routines build on all three. smBulge2Arc and smArc3Pnts flatten their points to XY
 * through SMPoints and return the nested holder classes. LATR, RTRnd, smBulge2Arc and smAngle read
 * system variables or the active editor, so they need a running AutoCAD session.
 */
using System;
using System.Linq;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

namespace VellaVo.C3DTools
{
	public class SMMath
	{
		public class ArcData
		{
			public Point3d midPnt;
			public Point3d radPnt;
			public double radius;
			public double midAng;
			public Boolean direction;

			public ArcData()
			{
				midPnt = new Point3d();
				radPnt = new Point3d();
				radius = 0.0;
				midAng = 0.0;
				direction = true;
			}
		}
		/// <summary>
		/// Filled by smBulge2Arc: radPnt is the arc center, midPnt is the point halfway along the
		/// arc, and each ...Alt field is its primary value times DIMALTF.
		/// </summary>
		public class Bulge2Arc
		{
			public double delta;
			public double radius;
			public double length;
			public double tangent;
			public double chordLength;
			public double chordBearing;
			public Point3d radPnt;
			public double radiusAlt;
			public double lengthAlt;
			public double tangentAlt;
			public double chordLengthAlt;
			public Point3d midPnt;

			public Bulge2Arc()
			{
				delta = 0.0;
				radius = 0.0;
				length = 0.0;
				tangent = 0.0;
				chordLength = 0.0;
				chordBearing = 0.0;
				radPnt = new Point3d();
				radiusAlt = 0.0;
				lengthAlt = 0.0;
				tangentAlt = 0.0;
				chordLengthAlt = 0.0;
				midPnt = new Point3d();
			}
		}
		public class Arc2Bulge
		{
			public Point3d stPnt;
			public Point3d edPnt;
			public double bulge;

			public Arc2Bulge()
			{
				stPnt = new Point3d();
				edPnt = new Point3d();
				bulge = 0.0;
			}
		}

		/// <summary>
		/// Filled by smArc3Pnts, with radPnt as the center and stPnt and edPnt ordered
		/// counterclockwise about it.
		/// </summary>
		public class Arc3Pnts
		{
			public Point3d stPnt;
			public Point3d radPnt;
			public Point3d edPnt;

			public Arc3Pnts()
			{
				stPnt = new Point3d();
				radPnt = new Point3d();
				edPnt = new Point3d();
			}
		}

		//=============================================
		// Math
		//=============================================
		/// <summary>
		/// Convert degrees to radians.
		/// </summary>
		public static double DTR(double angle)
		{
			return Math.PI * (angle / 180.0);
		}

		/// <summary>
		/// Convert radians to degrees.
		/// </summary>
		public static double RTD(double angle)
		{
			return angle * 180.0 / Math.PI;
		}

		/// <summary>
		/// Normalizes an angle to be >= 0 and < 2PI
		/// </summary>
		public static double NormR(double angle)
		{
			// Shifts the angle by one full turn per recursive call, so -π/2 becomes 3π/2 and 5π
			// becomes π; large magnitudes recurse once per turn.
			if (angle < 0.0) { return NormR(angle + 2.0 * Math.PI); }
			else if (2.0 * Math.PI <= angle) { return NormR(angle - 2.0 * Math.PI); }
			else { return angle; }
		}

		/// <summary>
		/// Converts to a left reading angle, taking the VIEWTWIST system variable into account.
		/// </summary>
		public static double LATR(double angle)
		{
			// Adds the view twist, keeps the angle if the result points up to 100° or from 280°
			// onward, and otherwise turns it half a turn. With a twist of 0, 100° stays and 190°
			// becomes 10°.
			angle = NormR(angle);
			double viewTwist = (double)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("VIEWTWIST");
			//Fuzzing Angle Correction: 
			double fuzz = DTR(10.0);

			if ((NormR(angle + viewTwist) <= Math.PI / 2 + fuzz) ||
				(3 * Math.PI / 2 + fuzz <= NormR(angle + viewTwist)))
			{ return angle; }
			else
			{ return NormR(angle + Math.PI); }
		}

		/// <summary>
		/// Compute the included angle between two vectors.
		/// </summary>
		public static double AATR(double sangle, double eangle)
		{
			// Returns the counterclockwise sweep from sangle to eangle: 350° to 10° gives 20°, 10°
			// to 350° gives 340°, and equal angles give 0, never a full turn.
			if (sangle < eangle)
			{
				return eangle - sangle;
			}
			else if (eangle < sangle)
			{
				return (2.0 * Math.PI + eangle - sangle);
			}
			else
			{
				return 0.0;
			}
		}

		//================================================================
		//
		//
		public static double Round(double number, int precision)
		{
			// Negative precision rounds to tens, hundreds and so on: Round(1234, -2) goes 12.34,
			// then 12, then 1200. Math.Round rounds a half to the even neighbour, so 1250 also
			// gives 1200.
			double calc1 = Math.Pow(10, Math.Abs(precision));
			if (precision < 0)
			{
				double tmp_val = number / calc1;
				double calc1_round = Math.Round(tmp_val, 0);
				return calc1_round * calc1;
			}
			return Math.Round(number, precision);
		}

		//
		public static double Fix(double number, int precision)
		{
			// Truncates toward zero instead of rounding: Fix(3.789, 2) splits into 3 and 0.789,
			// keeps 78 hundredths and gives 3.78. Fix(-3.789, 2) gives -3.78, and Fix(1299, -2)
			// gives 1200.
			double calc1 = Math.Pow(10, Math.Abs(precision));
			double calc_num_int = 0.0;
			double calc_number = 0.0;
			double result = 0.0;
			if (precision < 0)
			{
				double tmp_val = number / calc1;
				double calc1_round = Math.Truncate(tmp_val);
				return calc1_round * calc1;
			}
			else if (precision == 0)
			{
				return Math.Truncate(number);
			}
			calc_num_int = Math.Truncate(number);
			calc_number = number - calc_num_int;

			result = Math.Truncate(calc_number * calc1);
			result /= calc1;

			return calc_num_int + result;
		}

		//================================================================
		// Rounds an angle in radians according to AUPREC: converts to
		// degrees, minutes and seconds, rounds, and converts back to radians.
		public static double RTRnd(double ang)
		{
			// Splits the normalized angle into degrees, minutes and seconds. AUPREC 0 rounds to
			// whole degrees on the minutes; 1 or 2 round to whole minutes on the seconds, carrying
			// into degrees; higher values round the seconds to prec-4 places. Example: 45.51° is
			// 45°30'36", which gives 46° at 0 and 45°31' at 1.
			ang = RTD(NormR(ang));
			double d = Fix(ang, 0);
			double m = (ang - d) * 60;
			double s = (m - Fix(m, 0)) * 60;
			m = Fix(m, 0);
			short prec = (short)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("AUPREC");
			if (prec == 0)
			{
				return DTR(30 <= m ? d + 1 : d);
			}
			else if (prec <= 2)
			{
				if (30 <= s)
				{
					m++;
				}
				if ((60 == m))
				{
					d++;
					m = 0.0;
				}
				return (DTR(d + m / 60));
			}
			if (prec == 3)
			{
				prec = 4;
			}
			return (DTR(d + (m + (Round(s, prec - 4) / 60)) / 60));
		}
		//===============================================

		// Returns true if "abs(dbl1-dbl2) <= fuzz" is true.
		public static bool smEqual(double dbl1, double dbl2, double fuzz)
		{
			double abs = Math.Abs(dbl1 - dbl2);
			return (abs <= fuzz) ? true : false;
		}

		// Returns the Number of Decimal Places in a number rounded to 'precision'
		public static int NumDP(double num, int precision)
		{
			// The result is only ever 0 or precision: NumDP(2.0004, 3) rounds to 2.0 and gives 0,
			// while NumDP(2.5, 3) gives 3.
			double calc_num = Round(num, precision);
			double tol;
			tol = (precision <= 8) ? Math.Pow(10, -1 - precision) : 0.000000001;
			double i_num = Math.Floor(calc_num);
			if (smEqual(calc_num, i_num, tol))
			{
				return 0;
			}
			return precision;
		}

		//===============================================

		public static Bulge2Arc smBulge2Arc(Point3d stPnt, Point3d edPnt, double bulge, bool round)
		{
			Bulge2Arc ptd = new Bulge2Arc();

			stPnt = SMPoints.XYZ2XY(stPnt);
			edPnt = SMPoints.XYZ2XY(edPnt);

			double chordLen = stPnt.DistanceTo(edPnt);
			double chordAng = SMPoints.Angle(stPnt, edPnt);

			// hgt is the arc's height above the chord, bulge times half the chord, and r = (c² +
			// 4h²) / 8h. Chord 2 with bulge 1 gives h 1 and r 1, a half circle. A zero bulge makes
			// h zero and r infinite.
			double hgt = Math.Abs((bulge * chordLen) / 2.0);
			double rad = ((chordLen * chordLen) + (4 * hgt * hgt)) / (8.0 * hgt);

			Point3d cenPnt = SMPoints.Polar(stPnt, chordAng, chordLen / 2.0);
			Point3d radPnt = new Point3d();

			// hgt - rad is negative for arcs shorter than a half circle. The center therefore
			// lands left of the chord for a positive bulge, and crosses to the right once the arc
			// passes a half circle.
			if (0.0 < bulge)
				radPnt = SMPoints.Polar(cenPnt, chordAng - SMMath.DTR(90.0), hgt - rad);
			else
				radPnt = SMPoints.Polar(cenPnt, chordAng + SMMath.DTR(90.0), hgt - rad);

			// When round is set, the bearings are rounded first, so delta, length and midPnt
			// follow the rounded angles.
			double sBrg = (round == true) ? SMMath.RTRnd(SMPoints.Angle(radPnt, stPnt))
										 : SMPoints.Angle(radPnt, stPnt);
			double eBrg = (round == true) ? SMMath.RTRnd(SMPoints.Angle(radPnt, edPnt))
										 : SMPoints.Angle(radPnt, edPnt);

			// The sweep always runs counterclockwise: start to end for a positive bulge, end to
			// start for a negative one.
			double delta = (0.0 < bulge) ? SMMath.AATR(sBrg, eBrg) : SMMath.AATR(eBrg, sBrg);

			Point3d midPnt = (0.0 < bulge) ? SMPoints.Polar(radPnt, sBrg + (delta / 2), rad)
										  : SMPoints.Polar(radPnt, eBrg + (delta / 2), rad);

			double len = delta * (rad);
			double tangent = 0.0;
			// r·tan(Δ/2) grows without bound near a half circle, so the tangent is 0 for a half
			// circle or more; Δ 90° with r 10 gives 10.
			if (SMMath.smEqual(delta, Math.PI, 0.00000001))
			{
				tangent = 0.0;
			}
			else if (delta < Math.PI)
			{
				tangent = rad * Math.Tan(delta / 2.0);
			}
			else
			{ tangent = 0.0; }
			double altFactor = (double)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("DIMALTF");
			double lenOfRad = rad * altFactor;
			double lenOfLen = len * altFactor;
			double chordLenAlt = chordLen * altFactor;
			double tan2 = tangent * altFactor;

			ptd.delta = delta;
			ptd.radius = rad;
			ptd.length = len;
			ptd.tangent = tangent;
			ptd.chordLength = chordLen;
			ptd.chordBearing = chordAng;
			ptd.radPnt = radPnt;
			ptd.radiusAlt = lenOfRad;
			ptd.lengthAlt = lenOfLen;
			ptd.tangentAlt = tan2;
			ptd.chordLengthAlt = chordLenAlt;
			ptd.midPnt = midPnt;

			return (ptd);
		}

		public static Arc3Pnts smArc3Pnts(Point3d stPnt, Point3d midPnt, Point3d edPnt)
		{
			Arc3Pnts data = new Arc3Pnts();

			stPnt = SMPoints.XYZ2XY(stPnt);
			midPnt = SMPoints.XYZ2XY(midPnt);
			edPnt = SMPoints.XYZ2XY(edPnt);

			// Check if the Points are Collinear, if not
			// Find the Start, Mid, and End points
			// Just because they were picked left to right doesn't
			// mean that they are returned in arc order!
			double brg1 = SMPoints.Angle(stPnt, midPnt);
			double brg2 = SMPoints.Angle(midPnt, edPnt);
			double brg3 = 0.0;
			// L1 and L2 are the perpendicular bisectors of the two chords, each given by the chord
			// midpoint and a point 100 units off it. A point on both bisectors is equally far from
			// all three points.
			Point3d L1P = SMPoints.Polar(stPnt, brg1, stPnt.DistanceTo(midPnt) / 2.0);
			Point3d L1P2 = SMPoints.Polar(L1P, brg1 + (Math.PI / 2), 100.0);
			Point3d L2P = SMPoints.Polar(midPnt, brg2, midPnt.DistanceTo(edPnt) / 2.0);
			Point3d L2P2 = SMPoints.Polar(L2P, brg2 + (Math.PI / 2), 100.0);

			Point3d intP = new Point3d();
			bool b = SMPoints.Inters(L1P, L1P2, L2P, L2P2, out intP);

			// Lines L1 and L2 Intersect at intP because they are NOT Collinear
			if (b)
			{
				brg1 = SMPoints.Angle(intP, stPnt);
				brg2 = SMPoints.Angle(intP, midPnt);
				brg3 = SMPoints.Angle(intP, edPnt);

				double ang1 = SMMath.AATR(brg1, brg2);
				double ang2 = SMMath.AATR(brg2, brg3);
				double ang3 = SMMath.AATR(brg1, brg3);
				// Because sweeps are counterclockwise, start→mid plus mid→end equals start→end
				// only when the picks already run counterclockwise; otherwise start and end are
				// swapped.
				if (smEqual((ang1 + ang2), ang3, 0.0001))
				{
					// Everything is OK
					data.stPnt = stPnt;
					data.edPnt = edPnt;
					data.radPnt = intP;
				}
				else
				{
					data.stPnt = edPnt;
					data.edPnt = stPnt;
					data.radPnt = intP;
				}
			}
			// If Inters returns false, all three points keep their default origin values.
			return data;
		}

		public static double smMax(params double[] nums)
		{
			// Because the search starts from Double.MinValue, an empty call returns
			// Double.MinValue.
			double maxValue = System.Double.MinValue;
			for (int i = 0; i < nums.Length; i++)
			{
				maxValue = Math.Max(maxValue, nums[i]);
			}
			return maxValue;
		}

		public static double smAngle(Point3d pt1, Point3d pt2)
		{
			double reVal = 0.0;
			// Measures the pt1→pt2 direction within the current UCS XY plane, counterclockwise
			// from the UCS X axis.
			Matrix3d ucs = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
			CoordinateSystem3d coord = ucs.CoordinateSystem3d;
			Plane p = new Plane(coord.Origin, coord.Xaxis, coord.Yaxis);
			reVal = (pt2 - pt1).AngleOnPlane(p);
			return reVal;
		}
	}
}
