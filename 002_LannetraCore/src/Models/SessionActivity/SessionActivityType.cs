/*
 * Pairs display text with a session type and an activity type, on top of the members inherited
 * from BaseModel.
 */
using Lannetra.Core.Models.Base;
using Lannetra.Core.Models.Commons;
using System;

namespace Lannetra.Core.Models.SessionActivity
{
	public class SessionActivityType : BaseModel
	{
		public string DisplayTxt { get; set; }
		public ActivitySessionTypeEnum Type { get; set; }
		public ActivityType ActivityType { get; set; }

	}
}
