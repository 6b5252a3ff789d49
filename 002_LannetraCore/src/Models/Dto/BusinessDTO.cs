/*
 * Carries a business record: contact fields, a license count, the license expiry date and code, a
 * custom link, a type value and a geofencing flag.
 */
using Lannetra.Core.Models.Commons;
using System;

namespace Lannetra.Core.Models.Dto
{
	public class BusinessDTO
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string Email { get; set; }
		public string Adress { get; set; }
		public string Phone { get; set; }
		public int Licenses { get; set; }
		public DateTime LicenseExpiresOn { get; set; }
		public string LicenseCode { get; set; }
		public string CustomLink { get; set; }
		public BusinessType Type { get; set; }
		public bool GeofencingEnabled { get; set; }
	}

}
