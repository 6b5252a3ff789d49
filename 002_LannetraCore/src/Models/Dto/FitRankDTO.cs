/*
 * Describes a fit rank level with its label, icon and minimum fit points. The SQLite attributes
 * make Id an auto-incremented key.
 */
using Lannetra.Core.Models.Commons;
using SQLite;

namespace Lannetra.Core.Models.Dto
{
    public class FitRankDTO
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public FitRank FitRank { get; set; }
        public string FitRankLabel { get; set; }
        public int MinimumFitPoints { get; set; }
        public string FitRankIconUri { get; set; }
    }
}
