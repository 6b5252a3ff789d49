/*
 * Holds one user's profile: two identifier strings, full, given and family names, email, and a
 * picture Uri.
 */
using System;

namespace Lannetra.Core.Models
{
    public class GoogleUser
    {
        public string Id { get; set; }
        public string ExternalId { get; set; }
		public string Name { get; set; }
		public string GivenName { get; set; }
		public string FamilyName { get; set; }
		public string Email { get; set; }
		public Uri Picture { get; set; }
	}
}
