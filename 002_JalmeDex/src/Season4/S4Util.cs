/*
 * Provides a geometry helper and calendar helpers. The geometry helper gives the squared distance
 * from a point to a segment. The calendar helpers number weeks that begin on Monday.
 */
using System;
using UnityEngine;

namespace Season4
{
    public class S4Util
    {
        public static float PointToSegSqrt(Vector2 p, Vector2 p1, Vector2 p2)
        {
            // cross is the dot product of p1→p2 with p1→p. If it is zero or negative, p projects
            // before p1, so the result is the distance to p1. This also covers p1 equal to p2.
            float cross = (p2.x - p1.x) * (p.x - p1.x) + (p2.y - p1.y) * (p.y - p1.y);
            if (cross <= 0)
                return (p.x - p1.x) * (p.x - p1.x) + (p.y - p1.y) * (p.y - p1.y);

            float d2 = (p2.x - p1.x) * (p2.x - p1.x) + (p2.y - p1.y) * (p2.y - p1.y);
            if (cross >= d2)
                return (p.x - p2.x) * (p.x - p2.x) + (p.y - p2.y) * (p.y - p2.y);

            // r is where the projection falls along the segment. For p=(1,1), p1=(0,0), p2=(2,0):
            // cross 2, d2 4, r 0.5, foot (1,0), result 1.
            float r = cross / d2;
            float px = p1.x + (p2.x - p1.x) * r;
            float py = p1.y + (p2.y - p1.y) * r;

            return (p.x - px) * (p.x - px) + (py - p.y) * (py - p.y);

        }

        public static int GetWeek(DateTime date)
        {
            // 1970-01-05 was a Monday, so the week number changes at Monday midnight. The int cast
            // truncates toward zero, so dates up to a week before that day also give week 0.
            DateTime startDate = new DateTime(1970, 1, 5);
            int weekNum = (int)((date - startDate).TotalDays / 7);
            return weekNum;
        }

        public static bool IsSameWeek(DateTime date1, DateTime date2)
        {
            return GetWeek(date1) == GetWeek(date2);
        }

        public static DateTime GetWeekStart(DateTime date)
        {
            DateTime result = date;
            var dayOfWeek = result.DayOfWeek;
            // Subtracting the enum values gives 0 for Monday through 5 for Saturday. Sunday would
            // give -1, so it is set to 6 to step back to the previous Monday. The constructor
            // below then drops the time of day.
            int days = dayOfWeek - DayOfWeek.Monday;
            if (dayOfWeek == DayOfWeek.Sunday)
            {
                days = 6;
            }
            result = result.AddDays(-days);
            result = new DateTime(result.Year, result.Month, result.Day);

            return result;
        }
    }
}
