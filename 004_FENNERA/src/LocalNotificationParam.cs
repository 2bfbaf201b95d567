/*
 * Local notification settings. An abstract base holds the title, description and a base64 image
 * string. Four subclasses add scheduling: a delay or trigger time in seconds, and daily, weekly
 * and monthly schedules given as hour, minute and seconds fields, with a weekday or day of month
 * where needed.
 */
namespace FENNERA{
    public abstract class LocalNotificationParam {
        public string title;
        public string desc;
        public string base64Image;
    }

    public class LocalNotificationDelayParam : LocalNotificationParam {
        public long delaySeconds;
        public long triggerAtSeconds;
    }

    public class LocalNotificationDailyParam : LocalNotificationParam {
        public int dailyHour;
        public int dailyMinute;
        public int dailySeconds;
    }

    public class LocalNotificationWeeklyParam : LocalNotificationParam {
        public SGWeeklyDay weeklyDay;
        public int weeklyHour;
        public int weeklyMinute;
        public int weeklySeconds;
    }

    public class LocalNotificationMonthlyParam : LocalNotificationParam {
        public int monthlyDay;
        public int monthlyHour;
        public int monthlyMinute;
        public int monthlySeconds;
    }
}
