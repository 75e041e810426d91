namespace SyteVel.Services.Domain.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The last moment of the day, e.g. 2024-05-10 10:00 gives 2024-05-10 23:59:59.999.
        /// </summary>
        public static DateTime LastHour(this DateTime data) => data.Date.AddDays(1).AddTicks(-TimeSpan.TicksPerMillisecond);
    }
}
