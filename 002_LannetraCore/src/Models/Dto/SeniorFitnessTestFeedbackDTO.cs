/*
 * Stores one set of senior fitness test results: weight, height, waist size, smoking status, and
 * integer scores for strength, flexibility, endurance and balance items. The SQLite attributes
 * make Id an auto-incremented primary key when the class is used as a local table.
 */
using SQLite;
using System;

namespace Lannetra.Core.Models.Dto
{
    public class SeniorFitnessTestFeedbackDTO
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public DateTime TestDate { get; set; }
        public double Weight { get; set; }
        public double Height { get; set; }
        public double WaistSize { get; set; }
        public bool Smoker { get; set; }
        public int StrengthChairStand { get; set; }
        public int StrengthArmCurls { get; set; }
        public int FlexibilityChairSitAndReach { get; set; }
        public int FlexibilityBackScratch { get; set; }
        public int Endurance6MinuteWalk { get; set; }
        public int Endurance2MinuteStep { get; set; }
        public int Balance8FootUpAndGo { get; set; }
    }
}
