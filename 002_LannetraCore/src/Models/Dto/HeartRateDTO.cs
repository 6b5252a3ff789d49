/*
 * One timed heart-rate reading with a battery level; activities store lists of these as JSON.
 */
using System;

namespace Lannetra.Core.Models.Dto
{
    public class HeartRateDTO
    {
        public int HeartRate { get; set; }
        public DateTime Time { get; set; }
        public int BatteryLevel { get; set; }
    }
}
