/*
 * Builds a per-kilometre split table for a recorded activity. When the bound view model reports a
 * new ActivityService, the page walks that service's normal location points in consecutive pairs.
 * It accumulates distance, moving time and heart rate into laps of about one kilometre, then adds
 * a final partial lap. The list is bound to kmCollectionView after the first lap's duration is
 * adjusted so the laps add up to the activity's total duration.
 */
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.ViewModels.Modules.Activity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Modules.Activity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityRecapKmView : ContentPage
    {
        public ActivityRecapKmView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Subscribes to the view model's property changes so the table is rebuilt once the service
        /// is set; the table is only built from that notification.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            (BindingContext as ActivityRecapViewModel).PropertyChanged += ActivityRecapKmView_PropertyChanged;
        }

        private void ActivityRecapKmView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only a change of ActivityService rebuilds the laps; other property changes are
                // ignored.
                case nameof(ActivityRecapViewModel.ActivityService):
                    InitKmDataTable();
                    break;
            }
        }

        private void InitKmDataTable()
        {
            var service = (BindingContext as ActivityRecapViewModel).ActivityService;
            var l = new List<LapDTO>();
            // d is the distance of the current lap in kilometres; unitOfTime holds its running
            // integer average heart rate.
            double d = 0;
            var totalDuration = new TimeSpan();
            var unitOfTime = 0;

            int totalCount = 0;
            int totalHeartRate = 0;

            if(service.ActivityLocationPoints != null && service.ActivityLocationPoints.Any())
            {
                // Points of any other type are dropped before pairing, so the index i refers to
                // this filtered list.
                var locationPoints = service.ActivityLocationPoints.Where(arg => arg.LocationPointType == LocationPointType.Normal).ToList();

                for (var i = 0; i < locationPoints.Count - 1; i++)
                {
                    double distance = 0;
                    // A LatitudeKalman of zero is taken to mean no smoothed position, so the raw
                    // coordinates are used instead of the Kalman ones.
                    if (locationPoints[i].LatitudeKalman == 0)
                    {
                        distance = ActivityHelper.Distance(locationPoints[i].Latitude, locationPoints[i].Longitude,
                        locationPoints[i + 1].Latitude, locationPoints[i + 1].Longitude, Xamarin.Essentials.DistanceUnits.Kilometers);
                    }
                    else
                    {
                        distance = ActivityHelper.Distance(locationPoints[i].LatitudeKalman, locationPoints[i].LongitudeKalman,
                        locationPoints[i + 1].LatitudeKalman, locationPoints[i + 1].LongitudeKalman, Xamarin.Essentials.DistanceUnits.Kilometers);
                    }

                    // Segments longer than 0.1 km or with a NaN distance are excluded entirely and
                    // add no distance, time or heart rate.
                    if (distance <= .1 && !double.IsNaN(distance))
                    {
                        d += distance;

                        var duration = locationPoints[i + 1].Time.Subtract(locationPoints[i].Time);

                        // A gap of more than 11 seconds still counts toward distance but not
                        // toward lap time, so pauses do not inflate the duration.
                        bool skip = duration.TotalSeconds > 11;

                        if (!skip)
                        {
                            totalDuration += duration;
                        }

                        // Heart-rate samples are matched by the same index as the filtered points;
                        // integer division gives the average, e.g. 450 over 3 samples is 150.
                        if (service.HeartRates != null && service.HeartRates.Any() && i < service.HeartRates.Count())
                        {
                            totalCount++;
                            totalHeartRate += service.HeartRates[i].HeartRate;

                            unitOfTime = totalHeartRate / totalCount;
                        }

                        // A lap closes as soon as its distance reaches 1 km, so it can slightly
                        // exceed 1. Pace is minutes per kilometre: 5.5 minutes over 1.02 km is
                        // about 5.39.
                        if (d >= 1)
                        {
                            var l1 = new LapDTO
                            {
                                Id = l.Count + 1,
                                TotalDistance = d,
                                TotalDuration = totalDuration,
                                AverageHeartRate = unitOfTime,
                                Pace = TimeSpan.FromMinutes(totalDuration.TotalMinutes / d)
                            };

                            if (l1.TotalDistance > 0.01 && l1.TotalDuration > new TimeSpan(0, 0, 2))
                            {
                                // Speed is in km/h, e.g. 1.02 km in 330 s is about 11.1 km/h. It
                                // is set only when distance and time are large enough.
                                l1.AverageSpeed = l1.TotalDistance / l1.TotalDuration.TotalHours;
                            }

                            l.Add(l1);

                            unitOfTime = 0;
                            totalCount = 0;
                            totalHeartRate = 0;

                            d = 0;
                            totalDuration = TimeSpan.FromSeconds(0);
                        }
                    }

                    // On the last pair, leftover distance becomes a final lap. Its distance is the
                    // fractional part of the activity total (5.37 km gives 0.37), not d. This
                    // check runs even when the last segment was excluded.
                    if (i == locationPoints.Count - 2 && d > 0)
                    {
                        var distanceLast = service.Activity.TotalDistance - Math.Truncate(service.Activity.TotalDistance);

                        var lapDTO = new LapDTO
                        {
                            Id = l.Count + 1,
                            TotalDistance = distanceLast,
                            TotalDuration = totalDuration,
                            AverageHeartRate = unitOfTime,
                            Pace = distanceLast > 0 ? TimeSpan.FromMinutes(totalDuration.TotalMinutes / distanceLast) : TimeSpan.Zero
                        };

                        if (lapDTO.TotalDistance > 0.01 && lapDTO.TotalDuration > new TimeSpan(0, 0, 2))
                        {
                            lapDTO.AverageSpeed = lapDTO.TotalDistance / lapDTO.TotalDuration.TotalHours;
                        }

                        l.Add(lapDTO);
                    }
                }

                if (l != null && l.Count > 0)
                {
                    var totalDurationSeconds = l.Sum(x => x.TotalDuration.TotalSeconds);

                    // Time the laps leave out, from skipped gaps and excluded segments, is added
                    // to the first lap so lap times sum to the activity's duration.
                    l.FirstOrDefault().TotalDuration += service.Activity.TotalDuration - TimeSpan.FromSeconds(totalDurationSeconds);
                }

                // When there are no location points, ItemsSource is left unchanged.
                kmCollectionView.ItemsSource = l;
            }
        }
    }
}
