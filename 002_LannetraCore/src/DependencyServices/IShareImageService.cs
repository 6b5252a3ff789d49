/*
 * Image-sharing contract that works on byte arrays: it prepares a picture, builds logo,
 * distance-only or full activity-stats watermarks, and saves an image to the gallery.
 */
using Lannetra.Core.Models.Commons;
using System;

namespace Lannetra.Core.DependencyServices
{
	public interface IShareImageService
	{
		byte[] InitializeSharePicture(byte[] pictureBytes);
		byte[] GenerateLogoWatermark();
		byte[] GenerateSimpleWatermark(double distance);
		byte[] GenerateFullWatermark(double distance, TimeSpan duration, TimeSpan pace, double speed, ActivityType type);
		void SaveImageToGallery(byte[] image, string filename);
	}
}
