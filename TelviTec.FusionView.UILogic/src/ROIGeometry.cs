using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace TelviTec.FusionView.UILogic
{
    public class ROIGeometry
    {
        /// <summary>
        /// The threshold used for comparing floats.
        /// </summary>
        public const double STRAIGHT_EPSILON = 0.1;

        /// <summary>
        /// The dot size for on-edge checks.
        /// </summary>
        public const double DOT_SIZE_EPSILON = 10.0;

        /// <summary>
        /// The minimum length of an edge. If it's shortened our of this limit, the edge mesh may be broken.
        /// </summary>
        public const double MIN_SEGMENT_LENGTH = 10.0;

        /// <summary>
        /// A sentinel for "no point". It is compared with exact equality, so it must not be rebuilt
        /// from computed values.
        /// </summary>
        public static readonly Point NonPoint = new Point(double.MinValue, double.MinValue);

        public class Segment
        {
            public Point A;
            public Point B;
            public double U, V, W;

            public Segment(Point a, Point b)
            {
                A = a;
                B = b;
                // The line is kept as U*x + V*y = W, and both A and B satisfy it. With A(0,0) and
                // B(4,3): U=-3, V=4, W=0.
                U = A.Y - B.Y;
                V = B.X - A.X;
                W = B.X * A.Y - A.X * B.Y;
            }

            public Point Projection(Segment line, Point ptThrough)
            {
                Point prj = ptThrough;
                double s = line.U * ptThrough.X + line.V * ptThrough.Y;
                // Solves this line together with the line through ptThrough parallel to the given
                // line. When they are parallel (det exactly 0), ptThrough comes back unchanged.
                double det = this.V * line.U - this.U * line.V;

                if (det != 0)
                {
                    double result = this.V * s - this.W * line.V;
                    prj.X = result / det;

                    result = this.W * line.U - this.U * s;
                    prj.Y = result / det;
                }

                return prj;
            }

            public Point LineCrossing(Segment other)
            {
                Point point = NonPoint;

                // An exact zero test. Parallel or coincident lines give NonPoint, which callers
                // must compare with ==.
                double det = this.V * other.U - this.U * other.V;

                if (det != 0)
                {
                    double result = this.V * other.W - this.W * other.V;
                    point.X = result / det;

                    result = this.W * other.U - this.U * other.W;
                    point.Y = result / det;
                }

                return point;
            }

            public Point SegmentCrossing(Segment other)
            {
                Point point = LineCrossing(other);

                // If segments do not have common inner points - return NonPoint

                const double d = 1.0;

                // Both bounding boxes are widened by d, so a crossing up to 1 unit past a segment
                // end still counts.
                if (point != NonPoint &&
                    Math.Min(A.X, B.X) - d <= point.X && point.X <= Math.Max(A.X, B.X) + d &&
                    Math.Min(A.Y, B.Y) - d <= point.Y && point.Y <= Math.Max(A.Y, B.Y) + d &&
                    Math.Min(other.A.X, other.B.X) - d <= point.X && point.X <= Math.Max(other.A.X, other.B.X) + d &&
                    Math.Min(other.A.Y, other.B.Y) - d <= point.Y && point.Y <= Math.Max(other.A.Y, other.B.Y) + d)
                {
                    return point;
                }

                return NonPoint;
            }
        }
        /// <summary>
        /// Gives a midpoint for two points.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static Point Midpoint(Point a, Point b)
        {
            return new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2);
        }


        /// <summary>
        /// Gives a point which is a given distance above or below a line and also lies on the perpendicular bisector
        /// of the line.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="distance"></param>
        /// <param name="above"></param>
        /// <returns></returns>
        public static Point PointOnPerpendicular(Point a, Point b, double distance, bool above)
        {
            // The offset starts from b, not from the midpoint. For a(0,0), b(4,3), distance 10,
            // above: ratio 2 gives (10,-5), which is 10 away from b and perpendicular to ab.
            // "above" means negative Y. A zero-length segment returns b, and the sign of distance
            // is ignored.
            var m = new Point(b.X, b.Y);

            double multipier = above ? -1 : 1;
            double divider = multipier * Math.Sign(a.Y - b.Y) * Math.Sign(b.X - a.X);
            double len = (a - b).Length;
            double dx = Math.Abs(a.X - b.X);
            double dy = Math.Abs(a.Y - b.Y);

            if (a.X == b.X)
            {
                divider = 1;
            }

            if (len > 0)
            {
                distance = Math.Abs(distance);

                double ratio = distance / len;

                m.X += dy * ratio * divider;
                m.Y += dx * ratio * multipier;

            }

            return m;
        }

        /// <summary>
        /// Checks if ROI is self-crossed if one point is moved to a given place.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="index"></param>
        /// <param name="newPointA"></param>
        /// <returns></returns>
        public static bool SelfCrossingIfOneMoved(List<Point> point, int index, Point newPointA)
        {
            // Needs a non-empty list, or the modulo divides by zero. Only the two edges touching
            // the moved vertex are tested. Edges that share an endpoint with them are skipped, so
            // a triangle never reports a crossing.
            int previous = (point.Count + index - 1) % point.Count;
            int current = index;
            int next = (index + 1) % point.Count;

            for (int i = 0; i < point.Count; ++i)
            {
                if (i != previous && i != current && (i + 1) % point.Count != previous &&
                    Crosses(point[i], point[(i + 1) % point.Count], point[previous], newPointA))
                {
                    return true;
                }
            }

            for (int i = 0; i < point.Count; ++i)
            {
                if (i != previous && i != current && i != next &&
                    Crosses(point[i], point[(i + 1) % point.Count], newPointA, point[next]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same idea as SelfCrossingIfOneMoved, with the vertices at index and index + 1 replaced
        /// by newPointA and newPointB. Edges sharing a vertex with a tested edge are skipped.
        /// </summary>
        public static bool SelfCrossingIfTwoMoved(List<Point> point, int index, Point newPointA, Point newPointB)
        {
            int previous = (point.Count + index - 1) % point.Count;
            int current = index;
            int next = (index + 1) % point.Count;
            int n2 = (index + 2) % point.Count;

            for (int i = 0; i < point.Count; ++i)
            {
                if (i != previous && i != current && (i + 1) % point.Count != previous &&
                    Crosses(point[i], point[(i + 1) % point.Count], point[previous], newPointA))
                {
                    return true;
                }
            }

            for (int i = 0; i < point.Count; ++i)
            {
                if (i != previous && i != current && i != next &&
                    Crosses(point[i], point[(i + 1) % point.Count], newPointA, newPointB))
                {
                    return true;
                }
            }

            for (int i = 0; i < point.Count; ++i)
            {
                if (i != previous && i != current && i != next && i != n2 &&
                    Crosses(point[i], point[(i + 1) % point.Count], newPointB, point[n2]))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Checks if line segments AB and CD are crossing. Produces some false positives, which are filtered out by
        /// method ReallyCrosses.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        public static bool Crosses(Point a, Point b, Point c, Point d)
        {
            // Math.Sign returns -1, 0 or 1, and the XOR is non-zero whenever the two signs differ,
            // including when one is 0. An endpoint lying on the other line therefore counts as
            // crossing. Fully collinear segments give 0 ^ 0 and do not count.
            double bcdChange = Math.Sign(Vector.CrossProduct(c - a, b - a)) ^ Math.Sign(Vector.CrossProduct(d - a, b - a));
            double bcaChange = Math.Sign(Vector.CrossProduct(a - c, d - c)) ^ Math.Sign(Vector.CrossProduct(b - c, d - c));

            return bcdChange != 0 && bcaChange != 0;
        }

        /// <summary>
        /// Checks if segment AB really crosses segment CD.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        public static bool ReallyCrosses(Point a, Point b, Point c, Point d)
        {
            bool crosses = ROIGeometry.Crosses(a, b, c, d);
            // These exact on-segment tests discard crossings where a point lies exactly on the
            // other segment. If a equals c, AreReallyStraight(a, c, b) is true, so edges that only
            // share a vertex are not reported.
            bool straight = AreReallyStraight(a, c, b) ||
                            AreReallyStraight(a, d, b) ||
                            AreReallyStraight(c, a, d) ||
                            AreReallyStraight(c, b, d);

            bool result = crosses && !straight;

            return result;
        }

        /// <summary>
        /// Checks if regions are intersecting.
        /// </summary>
        /// <param name="polygonA"></param>
        /// <param name="polygonB"></param>
        /// <returns></returns>
        public static bool IsReallyIntersecting(List<Point> polygonA, List<Point> polygonB)
        {
            // Only edge crossings are tested, so one polygon lying wholly inside the other returns
            // false. Null input or fewer than 3 points also returns false.
            if (polygonA != null && polygonB != null &&
                polygonA.Count >= 3 && polygonB.Count >= 3)
            {
                for (int i = 0; i < polygonA.Count; ++i)
                {
                    Point a = polygonA[i];
                    Point b = polygonA[(i + 1) % polygonA.Count];

                    for (int j = 0; j < polygonB.Count; ++j)
                    {
                        Point c = polygonB[j];
                        Point d = polygonB[(j + 1) % polygonB.Count];

                        if (ROIGeometry.ReallyCrosses(a, b, c, d))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if a dot is on the edge of a geometry.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="g"></param>
        /// <returns></returns>
        public static bool IsDotOnEdge(Point p, Geometry g)
        {
            Geometry dot = ROIGeometry.MakeRectangleGeometry(p, DOT_SIZE_EPSILON, DOT_SIZE_EPSILON);
            // Only Intersects counts. A 10x10 square fully inside or fully outside g returns
            // false, as does a g smaller than the square.
            IntersectionDetail result = g.FillContainsWithDetail(dot);
            var intersects = (result == IntersectionDetail.Intersects);

            return intersects;
        }

        /// <summary>
        /// Checks if two geometries intersects.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool Intersects(Geometry a, Geometry b)
        {
            IntersectionDetail result = a.FillContainsWithDetail(b);
            // Any overlap counts, including either geometry containing the other. Empty or
            // NotCalculated gives false.
            var intersects = result == IntersectionDetail.Intersects ||
                  result == IntersectionDetail.FullyContains||
                  result == IntersectionDetail.FullyInside;

            return intersects;
        }

        /// <summary>
        /// Checks if one geometry completely contains another.
        /// </summary>
        /// <param name="outer"></param>
        /// <param name="inner"></param>
        /// <returns></returns>
        public static bool Contains(Geometry outer, Geometry inner)
        {
            return outer.FillContainsWithDetail(inner) == IntersectionDetail.FullyContains;
        }


        /// <summary>
        /// Checks if line segments are straight line - that its distance between A, B and C is the same.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool AreStraight(Point a, Point b, Point c)
        {
            Vector ab = (Vector)a - (Vector)b;
            Vector bc = (Vector)b - (Vector)c;
            Vector ac = (Vector)a - (Vector)c;

            double abD = ab.Length;
            double bcD = bc.Length;
            double acD = ac.Length;

            // The sum of distances via b exceeds |ac| by less than the tolerance only when b is
            // close to segment ac. For a(0,0), c(10,0): b(5,0.5) gives 0.05, which passes, while
            // b(5,1) gives 0.2, which fails.
            bool result = Math.Abs(abD + bcD - acD) < STRAIGHT_EPSILON;

            return result;
        }

        /// <summary>
        /// Checks if line segments are straight line - an exact check with B lying between A and C.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool AreReallyStraight(Point a, Point b, Point c)
        {
            // Common Y-X-position-condition.
            bool onLines = (b.X - a.X) * (c.Y - a.Y) == (c.X - a.X) * (b.Y - a.Y);

            // B between A and C check.
            bool bBetweenAAndC = (b.X - a.X) * (b.X - c.X) <= 0 &&
                                 (b.Y - a.Y) * (b.Y - c.Y) <= 0;

            bool result = onLines && bBetweenAAndC;

            return result;
        }


        /// <summary>
        /// Checks if two dots are too close.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool AreTooClose(Point a, Point b)
        {
            // Points exactly MIN_SEGMENT_LENGTH apart are not too close.
            return ((Vector)a - (Vector)b).Length < MIN_SEGMENT_LENGTH;
        }

        public static bool IsGeometryFormingOnePolygon(Geometry geometry)
        {
            if (geometry != null)
            {
                var flattenPath = geometry.GetFlattenedPathGeometry();

                // Accepts only a flattened path with exactly one figure made of one
                // PolyLineSegment.
                if (flattenPath != null &&
                    flattenPath.Figures != null && flattenPath.Figures.Count == 1 &&
                    flattenPath.Figures[0].Segments != null && flattenPath.Figures[0].Segments.Count == 1)
                {
                    PathFigure f = flattenPath.Figures[0];
                    var segment = f.Segments[0] as PolyLineSegment;

                    if (segment != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Makes from a list of points a polygon geometry.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static Geometry MakePolygonGeometry(List<Point> list)
        {
            var geom = new StreamGeometry();
            geom.FillRule = FillRule.EvenOdd;
            using (StreamGeometryContext context = geom.Open())
            {
                // list must hold at least one point. The figure is closed, so the last point joins
                // back to the first. EvenOdd makes a self-crossing outline alternate between
                // filled and empty.
                context.BeginFigure(list[0], true /* is filled */, true /* is closed */);

                for (int i = 1; i < list.Count; ++i)
                {
                    context.LineTo(list[i], true /* is stroked */, false /* is smooth join */);
                }
            }
            // Frozen, so the geometry cannot be changed afterwards and can be shared across
            // threads.
            geom.Freeze();
            return geom;
        }


        /// <summary>
        /// Makes a geometry, where one point is moved to the position of replaced.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="replaced"></param>
        /// <param name="replacedIndex"></param>
        /// <returns></returns>
        public static Geometry MakeModifiedPolygonGeometry(List<Point> list, Point replaced, int replacedIndex)
        {
            var geom = new StreamGeometry();
            geom.FillRule = FillRule.EvenOdd;
            using (StreamGeometryContext context = geom.Open())
            {
                // The input list is not changed. A replacedIndex outside the list leaves every
                // point as it is.
                Point prev = list[0];

                if (replacedIndex == 0)
                {
                    prev = replaced;
                }

                context.BeginFigure(prev, true /* is filled */, true /* is closed */);

                for (int i = 1; i < list.Count; ++i)
                {
                    prev = list[i];

                    if (replacedIndex == i)
                    {
                        prev = replaced;
                    }

                    context.LineTo(prev, true /* is stroked */, false /* is smooth join */);
                }
            }
            geom.Freeze();
            return geom;
        }

        /// <summary>
        /// Makes a geometry, where all points are moved by same shift.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="shift"></param>
        /// <returns></returns>
        public static Geometry MakeTranslatedPolygonGeometry(List<Point> list, Vector shift)
        {
            var geom = new StreamGeometry();
            geom.FillRule = FillRule.EvenOdd;
            using (StreamGeometryContext context = geom.Open())
            {
                context.BeginFigure(list[0] + shift, true /* is filled */, true /* is closed */);

                for (int i = 1; i < list.Count; ++i)
                {
                    context.LineTo(list[i] + shift, true /* is stroked */, false /* is smooth join */);
                }
            }
            geom.Freeze();
            return geom;
        }



        /// <summary>
        /// Makes a circle geometry.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public static Geometry MakeCircleGeometry(Point p, double radius)
        {
            var geom = new StreamGeometry();
            geom.FillRule = FillRule.EvenOdd;
            using (StreamGeometryContext context = geom.Open())
            {
                // A single ArcTo whose start and end are equal draws nothing, so the circle is
                // made from two half arcs.
                context.BeginFigure(new Point(p.X - radius, p.Y), true /* is filled */, false /* is closed */);
                context.ArcTo(new Point(p.X + radius, p.Y), new Size(radius, radius), 0, true,
                    SweepDirection.Clockwise, true /* is stroked */, false /* is smooth join */);
                context.ArcTo(new Point(p.X - radius, p.Y), new Size(radius, radius), 0, true,
                    SweepDirection.Clockwise, true /* is stroked */, false /* is smooth join */);
            }
            geom.Freeze();
            return geom;
        }

        /// <summary>
        /// Makes a geometry - rectangle.
        /// </summary>
        /// <param name="center"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Geometry MakeRectangleGeometry(Point center, double width, double height)
        {
            // Rect throws for a negative width or height.
            var rect = new Rect(center.X - width / 2, center.Y - height / 2, width, height);
            var segment = new RectangleGeometry(rect);

            return segment;
        }

        /// <summary>
        /// Gives points from a geometry.
        /// </summary>
        /// <param name="geometry"></param>
        /// <returns></returns>
        public static List<Point> GetPointsFromGeometry(Geometry geometry)
        {
            List<Point> points = null;

            if (geometry != null)
            {
                var flattenPath = geometry.GetFlattenedPathGeometry();

                if (flattenPath != null &&
                    flattenPath.Figures != null && flattenPath.Figures.Count == 1 &&
                    flattenPath.Figures[0].Segments != null && flattenPath.Figures[0].Segments.Count == 1)
                {
                    PathFigure f = flattenPath.Figures[0];
                    var segment = f.Segments[0] as PolyLineSegment;

                    if (segment != null)
                    {
                        // The figure's StartPoint comes first, then the polyline segment's own
                        // points. Any geometry not matching the single-polyline shape gives null.
                        points = new List<Point>(segment.Points);
                        points.Insert(0, f.StartPoint);
                    }
                }
            }

            return points;
        }

        /// <summary>
        /// Gives an index near an edge of a point.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="vertex"></param>
        /// <returns></returns>
        public static int GetIndexOfNearEdge(Point p, List<Point> vertex)
        {
            // Returns the index i of edge (vertex[i], vertex[i+1]) for the first match, or -1. An
            // empty list gives -1.
            int result = -1;
            double epsilonSquare = DOT_SIZE_EPSILON * DOT_SIZE_EPSILON;

            for (int i = 0; i < vertex.Count; ++i)
            {
                Point a = vertex[i];
                Point b = vertex[(i + 1) % vertex.Count];

                // Points within DOT_SIZE_EPSILON of either endpoint never select that edge.
                if (epsilonSquare > (a.Y - p.Y) * (a.Y - p.Y) + (a.X - p.X) * (a.X - p.X) ||
                    epsilonSquare > (b.Y - p.Y) * (b.Y - p.Y) + (b.X - p.X) * (b.X - p.X))
                {
                    continue;
                }

                // The range test runs along Y for near-vertical edges and along X otherwise. A
                // point outside the edge's span is skipped.
                if (GetInclination(a, b) == Inclination.Vertical)
                {
                    if (Math.Sign(p.Y - a.Y) == Math.Sign(p.Y - b.Y))
                    {
                        continue;
                    }
                }
                else if (Math.Sign(p.X - a.X) == Math.Sign(p.X - b.X))
                {
                    continue;
                }

                double A = b.X - a.X;
                double B = b.Y - a.Y;
                // C is the cross product of (b - a) and (p - a). C*C / SAB is the squared distance
                // from p to the line, so no square root is taken. For a(0,0), b(100,0), p(50,6):
                // C=600, 360000 < 100*10000, so this is a hit.
                double C = A * p.Y - B * p.X + a.X * b.Y - b.X * a.Y;
                double SAB = A * A + B * B;

                if (epsilonSquare * SAB > C * C)
                {
                    return i;
                }
            }

            return result;
        }

        /// <summary>
        /// Gives a centroid from a list of points.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static Point Centroid(List<Point> points)
        {
            double x = 0, y = 0;
            foreach (var point in points)
            {
                x += point.X;
                y += point.Y;
            }
            // This is the average of the vertices, not the area centroid. An empty list gives NaN
            // coordinates.
            var centroid = new Point(x / points.Count, y / points.Count);

            return centroid;
        }

        /// <summary>
        /// Stretches a polygon.
        /// </summary>
        /// <param name="polygonPoints"></param>
        /// <param name="stretchLength"></param>
        /// <returns></returns>
        public static List<Point> StretchPolygon(List<Point> polygonPoints, double stretchLength)
        {
            // Null returns null. Otherwise the result is always a new list, and a zero radius
            // returns an unscaled copy. A negative stretchLength shrinks the polygon.
            List<Point> result = null;

            if (null != polygonPoints)
            {
                result = new List<Point>(polygonPoints);

                //Calculate Polygon Center 
                Point center = Centroid(result);

                double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;

                foreach (Point point in result)
                {
                    minX = Math.Min(minX, point.X);
                    maxX = Math.Max(maxX, point.X);

                    minY = Math.Min(minY, point.Y);
                    maxY = Math.Max(maxY, point.Y);
                }

                double dx = Math.Abs(maxX - minX);
                double dy = Math.Abs(maxY - minY);

                // This is half the sum of the bounding box width and height. The points are scaled
                // about the origin, then shifted back so the vertex average stays put. For square
                // (0,0)-(10,10) with stretchLength 5: radius 10, factor 1.5, result
                // (-2.5,-2.5)-(12.5,12.5).
                double radius = (dx + dy) / 2;
                if (0 != radius)
                {
                    //Calculate the stretch factor
                    var stretchFactor = (radius + stretchLength) / radius;

                    //Stretch Polygon points
                    var strtechedPoints = new List<Point>();
                    foreach (Point point in result)
                    {
                        var newPoint = new Point(point.X * stretchFactor, point.Y * stretchFactor);
                        strtechedPoints.Add(newPoint);
                    }

                    var shiftCenter = Centroid(strtechedPoints) - center;

                    //Reposition Stretched Polygon at orignal center position
                    var reposPoints = new List<Point>();
                    foreach (Point point in strtechedPoints)
                    {
                        var newPoint = point - shiftCenter;
                        reposPoints.Add(newPoint);
                    }

                    result = reposPoints;
                }
            }

            return result;
        }

        /// <summary>
        /// Inclinations of segments at angles such as 0, 45, 90 and 135.
        /// </summary>
        public enum Inclination
        {
            /// <summary>
            /// Every segment falls into one of these four buckets. Any slope that is not near an
            /// axis goes to one of the two diagonals.
            /// </summary>
            Vertical = 0,
            Horizontal,
            Diagonal,
            BackwardDiagonal,
        }

        /// <summary>
        /// Gives an inclination from a segment.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static Inclination GetInclination(Point a, Point b)
        {
            // X is tested first, so a segment shorter than the tolerance in X is Vertical even
            // when it is also flat.
            if (Math.Abs(a.X - b.X) < DOT_SIZE_EPSILON)
            {
                return Inclination.Vertical;
            }

            if (Math.Abs(a.Y - b.Y) < DOT_SIZE_EPSILON)
            {
                return Inclination.Horizontal;
            }

            // In y-down screen coordinates, equal signs mean the segment runs top-left to
            // bottom-right. For example, (0,0)-(20,20) is BackwardDiagonal and (0,20)-(20,0) is
            // Diagonal.
            if (Math.Sign(a.X - b.X) == Math.Sign(a.Y - b.Y))
            {
                return Inclination.BackwardDiagonal;
            }

            return Inclination.Diagonal;
        }
    }
}
