using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lannetra.Core.Services.TextToSpeech
{
    /// <summary>
    /// The voice coach of a session: what is said when the session is presented, at each exercise
    /// switch, ten seconds before an exercise ends, at each kilometre and at the set frequencies,
    /// spoken through ITextToSpeechService. The voice settings are read once, when the session's
    /// ActivityService creates it; with the voice coach off it says nothing.
    /// </summary>
    public class VoiceInstructorService
    {
        readonly ITextToSpeechService _textToSpeechService;
        readonly bool _hasVoiceCoach;
        readonly bool _hasDistanceAndPace;
        readonly bool _hasHeartRate;
        readonly bool _hasDurationNotification;
        readonly int _heartRateNotificationFrequency;
        readonly int _durationNotificationFrequency;

        /// <summary>
        /// Set by the activity once the first VMA exercise is reached, so the split training is
        /// explained only once.
        /// </summary>
        public bool _fractionned;

        TrainingItemDTO _currentItem;
        bool _isLastItem;
        double _minSpeed;
        double _maxSpeed;
        double _maxHeartRate;
        double _raceAvgSpeed;
        FieldType _field = FieldType.Outdoor;
        int _lastKm;
        int _lastDurationSlot;
        int _lastHeartRateSlot;
        DateTime _lastIntensityFeedback = DateTime.Now;

        public VoiceInstructorService()
        {
            _textToSpeechService = DependencyService.Get<ITextToSpeechService>();
            _hasVoiceCoach = Preferences.Get("HasVoiceCoach", true);
            _hasDistanceAndPace = Preferences.Get("HasDistanceAndPace", true);
            _hasHeartRate = Preferences.Get("HasHeartRate", true);
            _hasDurationNotification = Preferences.Get("HasDurationNotification", true);
            _heartRateNotificationFrequency = Preferences.Get("HeartRateNotificationFrequency", 30);
            _durationNotificationFrequency = Preferences.Get("DurationNotificationFrequency", 5);
        }

        /// <summary>
        /// The current exercise gives the limits: its maximum speed and heart rate, and 10 % under
        /// that speed as the lower limit. The session's last exercise tells whether it is the last.
        /// </summary>
        public void CalculateIntensityLimits(TrainingItemDTO current, TrainingItemDTO last)
        {
            _currentItem = current;
            _isLastItem = current != null && current == last;
            _maxSpeed = current?.SpeedMax ?? 0;
            _minSpeed = _maxSpeed * 0.9;
            _maxHeartRate = current?.HeartrateMax ?? 0;
        }

        public void PresentTestSeance(string firstName, TrainingItemDTO item)
        {
            Speak(string.Format(Strings.voice_presentTest, firstName, item?.TrainingLabel, SayTime(item?.Duration ?? TimeSpan.Zero)));
        }

        public void PresentFirstTest(TrainingItemDTO warmup)
        {
            Speak(string.Format(Strings.voice_presentFirstTest, SayTime(warmup?.Duration ?? TimeSpan.Zero)));
        }

        public void PresentSeance(string firstName, FieldType field, List<TrainingItemDTO> items, ActivityType type)
        {
            _field = field;
            var duration = new TimeSpan(items?.Sum(x => x.Duration.Ticks) ?? 0);
            Speak(string.Format(Strings.voice_presentSeance, firstName, items?.Count ?? 0, SayTime(duration)));
        }

        public void PresentRace(string firstName, TimeSpan predictionTime, double raceDistance, double raceAvgSpeed, double warmupSpeed)
        {
            _raceAvgSpeed = raceAvgSpeed;
            Speak(string.Format(Strings.voice_presentRace, firstName, warmupSpeed.ToString("0.#"), raceDistance.ToString("0.##"), SayTime(predictionTime), raceAvgSpeed.ToString("0.#")));
        }

        /// <summary>
        /// The warm-up is over and the distance starts again from zero for the race.
        /// </summary>
        public void PresentRealRace()
        {
            _lastKm = 0;
            _lastDurationSlot = 0;
            Speak(Strings.voice_presentRealRace);
        }

        public void StartingTest()
        {
            Speak(Strings.voice_startingTest);
        }

        public void StartTraining()
        {
            Speak(Strings.tracking_welcomeMessage);
            AnnounceItem(_currentItem);
        }

        public void LetsGoRace()
        {
            Speak(Strings.voice_letsGoRace);
        }

        public void HrLost()
        {
            if (_hasHeartRate)
                Speak(Strings.voice_hrLost);
        }

        /// <summary>
        /// Every duration period: the duration, then the current speed and average pace, and advice
        /// when the average speed is more than 5 % off the race objective.
        /// </summary>
        public void HandleRealRaceVoiceInstructions(TimeSpan duration, string firstName, double avgSpeed, double currentSpeed, TimeSpan pace)
        {
            if (!IsNewSlot(ref _lastDurationSlot, (int)duration.TotalMinutes / _durationNotificationFrequency))
                return;

            if (_hasDurationNotification)
                Speak(string.Format(Strings.voice_duration, SayTime(duration)));

            if (_hasDistanceAndPace)
            {
                Speak(string.Format(Strings.voice_racePace, currentSpeed.ToString("0.#"), SayPace(pace)));
                if (_raceAvgSpeed > 0 && avgSpeed < _raceAvgSpeed * 0.95)
                    Speak(string.Format(Strings.voice_speedUp, firstName));
                else if (_raceAvgSpeed > 0 && avgSpeed > _raceAvgSpeed * 1.05)
                    Speak(string.Format(Strings.voice_slowDown, firstName));
            }
        }

        public void HandleRaceHeatingExerciseSwitch(TrainingItemDTO next)
        {
            AnnounceItem(next);
        }

        public void SwitchExercise(string firstName, List<TrainingItemDTO> items, ActivityType type, FieldType field)
        {
            _field = field;
            var item = items.FirstOrDefault();
            if (!_fractionned && item != null && item.IsVMA)
                Speak(Strings.voice_fractionned);
            if (_isLastItem)
                Speak(string.Format(Strings.voice_lastExercise, firstName));
            AnnounceItem(item);
        }

        /// <summary>
        /// The regeneration that follows the test's steps ends the test; an item without a speed is
        /// announced by its name.
        /// </summary>
        public void SwitchFirstTestExercise(TrainingItemDTO next)
        {
            if (next == null)
                return;

            if (next.TrainingItemType == ExerciseType.RunningRegeneration)
                Speak(Strings.voice_testEnd);
            else if (next.SpeedMax > 0)
                Speak(string.Format(Strings.voice_testStep, next.SpeedMax.ToString("0.#")));
            else
                AnnounceItem(next);
        }

        /// <summary>
        /// Called at each GPS point; speaks once each time a new whole kilometre is passed: the
        /// average speed for cycling, the average pace otherwise.
        /// </summary>
        public void UpdateLastKmFeedbackFreeSession(double distanceKm, double avgSpeed, TimeSpan duration, ActivityType type)
        {
            if (!IsNewKm(distanceKm))
                return;

            if (type >= ActivityType.Cycling && type <= ActivityType.CyclingTrainingTest)
                Speak(string.Format(Strings.voice_kmSpeed, _lastKm, SayTime(duration), avgSpeed.ToString("0.#")));
            else
                Speak(string.Format(Strings.voice_kmPace, _lastKm, SayTime(duration), SayPace(ActivityHelper.CalculatePaceLap(distanceKm, duration))));
        }

        public void UpdateLastKmFeedback(List<TrainingItemDTO> items, ActivityType type, double distanceKm, TimeSpan duration)
        {
            if (IsNewKm(distanceKm))
                Speak(string.Format(Strings.voice_kmPace, _lastKm, SayTime(duration), SayPace(ActivityHelper.CalculatePaceLap(distanceKm, duration))));
        }

        public void UpdateLastKmRaceFeedback(double raceDistance, double distanceKm, double avgSpeed)
        {
            if (IsNewKm(distanceKm))
                Speak(string.Format(Strings.voice_kmRace, _lastKm, Math.Max(0, raceDistance - distanceKm).ToString("0.##"), avgSpeed.ToString("0.#")));
        }

        public void TerminateRaceFeedback(double raceDistance, double distanceKm, TimeSpan duration, TimeSpan pace)
        {
            Speak(string.Format(Strings.voice_raceEnd, distanceKm.ToString("0.##"), SayTime(duration), SayPace(pace)));
        }

        public void HandleRaceHeatingInstructions(TimeSpan remainingInItem, TrainingItemDTO item)
        {
            if ((int)remainingInItem.TotalSeconds == 10)
                Speak(string.Format(Strings.voice_countdown, item?.TrainingLabel));
        }

        public void HandleFirstTestInstructions(TimeSpan remainingInItem, List<TrainingItemDTO> items, HeartRateDTO lastHr)
        {
            if ((int)remainingInItem.TotalSeconds == 10 && items.Count > 1)
                Speak(items[1].SpeedMax > 0 ? string.Format(Strings.voice_nextTestStep, items[1].SpeedMax.ToString("0.#")) : string.Format(Strings.voice_nextExercise, items[1].TrainingLabel));
            else
                HeartRateFeedback(lastHr);
        }

        /// <summary>
        /// The duration every DurationNotificationFrequency minutes and the heart rate every
        /// HeartRateNotificationFrequency seconds, each when its setting is on.
        /// </summary>
        public void HandleFreeSessionInstructions(TimeSpan duration, HeartRateDTO lastHr, ActivityType type)
        {
            if (IsNewSlot(ref _lastDurationSlot, (int)duration.TotalMinutes / _durationNotificationFrequency) && _hasDurationNotification)
                Speak(string.Format(Strings.voice_duration, SayTime(duration)));

            if (IsNewSlot(ref _lastHeartRateSlot, (int)duration.TotalSeconds / _heartRateNotificationFrequency) && _hasHeartRate && lastHr != null)
                Speak(string.Format(Strings.voice_heartRate, lastHr.HeartRate));
        }

        /// <summary>
        /// Ten seconds before the exercise ends (nine when the timer skipped a second), the next
        /// exercise is announced. Otherwise, every HeartRateNotificationFrequency seconds of an
        /// effort, the intensity is checked against the limits: speed outdoors, heart rate indoors
        /// or without speed.
        /// </summary>
        public void HandleTrainingTime(TimeSpan remainingInItem, bool skippedSecond, string firstName, List<TrainingItemDTO> items, ActivityType type, HeartRateDTO lastHr, double currentSpeed, FieldType field)
        {
            int remaining = (int)remainingInItem.TotalSeconds;
            if (remaining == 10 || (skippedSecond && remaining == 9))
            {
                Speak(items.Count > 1 ? string.Format(Strings.voice_nextExercise, items[1].TrainingLabel) : string.Format(Strings.voice_countdown, items[0].TrainingLabel));
                return;
            }

            if (items[0].IsRest || (DateTime.Now - _lastIntensityFeedback).TotalSeconds < _heartRateNotificationFrequency)
                return;

            _lastIntensityFeedback = DateTime.Now;
            if (field == FieldType.Outdoor && _hasDistanceAndPace && _maxSpeed > 0 && currentSpeed > 0)
            {
                if (currentSpeed > _maxSpeed)
                    Speak(string.Format(Strings.voice_slowDown, firstName));
                else if (currentSpeed < _minSpeed)
                    Speak(string.Format(Strings.voice_speedUp, firstName));
            }
            else if (_hasHeartRate && lastHr != null && _maxHeartRate > 0)
            {
                Speak(lastHr.HeartRate > _maxHeartRate ? string.Format(Strings.voice_slowDown, firstName) : string.Format(Strings.voice_heartRate, lastHr.HeartRate));
            }
        }

        /// <summary>
        /// The exercise and its length, then its target: the speed outdoors, the heart rate indoors.
        /// </summary>
        void AnnounceItem(TrainingItemDTO item)
        {
            if (item == null)
                return;

            Speak(string.Format(Strings.voice_exercise, item.TrainingLabel, SayTime(item.Duration)));
            if (_field == FieldType.Outdoor && item.SpeedMax > 0)
                Speak(string.Format(Strings.voice_targetSpeed, item.SpeedMax.ToString("0.#")));
            else if (item.HeartrateMax > 0)
                Speak(string.Format(Strings.voice_targetHeartRate, item.HeartrateMax));
        }

        void HeartRateFeedback(HeartRateDTO lastHr)
        {
            if (_hasHeartRate && lastHr != null && (DateTime.Now - _lastIntensityFeedback).TotalSeconds >= _heartRateNotificationFrequency)
            {
                _lastIntensityFeedback = DateTime.Now;
                Speak(string.Format(Strings.voice_heartRate, lastHr.HeartRate));
            }
        }

        bool IsNewKm(double distanceKm)
        {
            if ((int)distanceKm <= _lastKm)
                return false;

            _lastKm = (int)distanceKm;
            return _hasDistanceAndPace;
        }

        static bool IsNewSlot(ref int lastSlot, int slot)
        {
            if (slot <= lastSlot)
                return false;

            lastSlot = slot;
            return true;
        }

        static string SayTime(TimeSpan time)
        {
            if (time.TotalHours >= 1)
                return string.Format(Strings.voice_timeHours, (int)time.TotalHours, time.Minutes);
            if (time.Minutes == 0)
                return string.Format(Strings.voice_seconds, time.Seconds);
            if (time.Seconds == 0)
                return string.Format(Strings.voice_minutes, time.Minutes);
            return string.Format(Strings.voice_time, time.Minutes, time.Seconds);
        }

        static string SayPace(TimeSpan pace)
        {
            return string.Format(Strings.voice_pace, (int)pace.TotalMinutes, pace.Seconds);
        }

        void Speak(string text)
        {
            if (_hasVoiceCoach)
                _textToSpeechService.SpeakAsync(text);
        }
    }
}
