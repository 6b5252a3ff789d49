/*
 * Keeps the three feedback forms for the current day (fitness state, workout, post-training) as
 * bindable state, together with a per-form flag saying today's entry is stored and a per-form
 * last-update time. The private constructor seeds all of this from the user in
 * Context.Instance.CurrentUser. Each save sends a form through FeedbackRepository and, on success,
 * refetches the user through AuthRepository. It then puts the form into that user's list in place
 * of any entry dated today and stores the user both in Context and in LocalFileStorage.
 */
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace Lannetra.Core.Services
{
    public class ClubFeedbackService : INotifyPropertyChanged
    {
        private static ClubFeedbackService _instance;
        /// <summary>
        /// Created on first read, so Context.Instance.CurrentUser must already be set by then; the
        /// constructor dereferences it directly.
        /// </summary>
        public static ClubFeedbackService Instance => _instance ?? (_instance = new ClubFeedbackService());
        private FitnessStateFeedbackDTO _fitnessStateTest;
        public FitnessStateFeedbackDTO FitnessStateTest 
        {
            get { return _fitnessStateTest; }
            set
            {
                _fitnessStateTest = value;
                OnPropertyChanged("FitnessStateTest");
            }
        }

        private WorkoutFeedbackDTO _workoutTest;
        public WorkoutFeedbackDTO WorkoutTest
        {
            get { return _workoutTest; }
            set
            {
                _workoutTest = value;
                OnPropertyChanged("WorkoutTest");
            }
        }

        private PostTrainingFeedbackDTO _postTrainingTest;
        public PostTrainingFeedbackDTO PostTrainingTest
        {
            get { return _postTrainingTest; }
            set
            {
                _postTrainingTest = value;
                OnPropertyChanged("PostTrainingTest");
            }
        }

        /// <summary>
        /// True once today's fitness entry is known to be stored: found at construction, or
        /// reported as sent by the last save call.
        /// </summary>
        private bool isFitnessTabValid;
        public bool IsFitnessTabValid
        {
            get { return isFitnessTabValid; }
            set
            {
                isFitnessTabValid = value;
                OnPropertyChanged("IsFitnessTabValid");
            }
        }

        private bool isWorkoutTabValid;
        public bool IsWorkoutTabValid
        {
            get { return isWorkoutTabValid; }
            set
            {
                isWorkoutTabValid = value;
                OnPropertyChanged("IsWorkoutTabValid");
            }
        }

        private bool isPostTrainingTabValid;
        public bool IsPostTrainingTabValid
        {
            get { return isPostTrainingTabValid; }
            set
            {
                isPostTrainingTabValid = value;
                OnPropertyChanged("IsPostTrainingTabValid");
            }
        }

        /// <summary>
        /// Taken from the seeded DTO's CreatedOn at construction, then set to DateTime.Now after a
        /// successful single-form save.
        /// </summary>
        private DateTime fitnessLastUpdate;
        public DateTime FitnessLastUpdate
        {
            get { return fitnessLastUpdate; }
            set
            {
                fitnessLastUpdate = value;
                OnPropertyChanged("FitnessLastUpdate");
            }
        }

        private DateTime workoutLastUpdate;
        public DateTime WorkoutLastUpdate
        {
            get { return workoutLastUpdate; }
            set
            {
                workoutLastUpdate = value;
                OnPropertyChanged("WorkoutLastUpdate");
            }
        }

        private DateTime postTrainingLastUpdate;
        public DateTime PostTrainingLastUpdate
        {
            get { return postTrainingLastUpdate; }
            set
            {
                postTrainingLastUpdate = value;
                OnPropertyChanged("PostTrainingLastUpdate");
            }
        }

        /// <summary>
        /// Used by the single-form saves; SaveClubFeedback builds its own repository instances
        /// instead.
        /// </summary>
        FeedbackRepository _feedbackRepository;
        AuthRepository _authRepository;

        private ClubFeedbackService()
        {
            _feedbackRepository = new FeedbackRepository();
            _authRepository = new AuthRepository();
            // Picks the first entry whose CreatedOn falls on today's local date; a null list or no
            // match gives a fresh empty DTO, so the form properties are never null after
            // construction.
            FitnessStateTest = Context.Instance.CurrentUser.FitnessStateFeedbacks?.FirstOrDefault(x => x.CreatedOn.Date == DateTime.Now.Date) ?? new FitnessStateFeedbackDTO();
            WorkoutTest = Context.Instance.CurrentUser.WorkoutFeedbacks?.FirstOrDefault(x => x.CreatedOn.Date == DateTime.Now.Date) ?? new WorkoutFeedbackDTO();
            PostTrainingTest = Context.Instance.CurrentUser.PostTrainingFeedbacks?.FirstOrDefault(x => x.CreatedOn.Date == DateTime.Now.Date) ?? new PostTrainingFeedbackDTO();

            // Any() uses the same date test as the line above, so a flag is true exactly when an
            // existing entry was chosen; a null list yields false.
            IsFitnessTabValid = Context.Instance.CurrentUser.FitnessStateFeedbacks?.Any(x => x.CreatedOn.Date == DateTime.Now.Date) ?? false;
            IsWorkoutTabValid = Context.Instance.CurrentUser.WorkoutFeedbacks?.Any(x => x.CreatedOn.Date == DateTime.Now.Date) ?? false;
            IsPostTrainingTabValid = Context.Instance.CurrentUser.PostTrainingFeedbacks?.Any(x => x.CreatedOn.Date == DateTime.Now.Date) ?? false;

            FitnessLastUpdate = FitnessStateTest.CreatedOn;
            WorkoutLastUpdate = WorkoutTest.CreatedOn;
            PostTrainingLastUpdate = PostTrainingTest.CreatedOn;
        }

        /// <summary>
        /// The flag takes the send result before anything else, so a failed send clears it. The
        /// user is then refetched and today's entry merged in. If the refetch returns null, the
        /// flag stays true but nothing is merged, and FitnessLastUpdate and local storage are left
        /// untouched.
        /// </summary>
        public async Task SaveFitness()
        {
            IsFitnessTabValid = await _feedbackRepository.SendFitnessFeedback(FitnessStateTest);
            if (!IsFitnessTabValid) { return; }
            var user = await _authRepository.GetUserInformations();
            if (user == null) { return; }
            // DateTime.Today matches the constructor's DateTime.Now.Date. An index of -1 means no
            // entry for today, so the form is appended. Otherwise it replaces that entry, which
            // keeps at most one entry per day from these saves.
            var index = user.FitnessStateFeedbacks.FindIndex(x => x.CreatedOn.Date == DateTime.Today);
            if (index == -1)
                user.FitnessStateFeedbacks.Add(FitnessStateTest);
            else
                user.FitnessStateFeedbacks[index] = FitnessStateTest;
            FitnessLastUpdate = DateTime.Now;

            // The freshly fetched user replaces the cached one, so feedback lists from the server
            // win over any older local copy before it is written to disk.
            Context.Instance.CurrentUser = user;
            LocalFileStorage.LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);
        }
        /// <summary>
        /// Same send, refetch, merge and persist sequence as SaveFitness, applied to the workout
        /// form and its list.
        /// </summary>
        public async Task SaveWorkout() 
        {
            IsWorkoutTabValid = await _feedbackRepository.SendWorkoutFeedback(WorkoutTest);
            if (!IsWorkoutTabValid) { return; }
            var user = await _authRepository.GetUserInformations();
            if (user == null) { return; }
            var index = user.WorkoutFeedbacks.FindIndex(x => x.CreatedOn.Date == DateTime.Today);
            if (index == -1)
                user.WorkoutFeedbacks.Add(WorkoutTest);
            else
                user.WorkoutFeedbacks[index] = WorkoutTest;
            WorkoutLastUpdate = DateTime.Now;

            Context.Instance.CurrentUser = user;
            LocalFileStorage.LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);
        }
        /// <summary>
        /// Same sequence as SaveFitness for the post-training form.
        /// </summary>
        public async Task SavePostTraining()
        {
            IsPostTrainingTabValid = await _feedbackRepository.SendPostTrainingFeedback(PostTrainingTest);
            if (!IsPostTrainingTabValid) { return; }
            var user = await _authRepository.GetUserInformations();
            if (user == null) { return; }
            var index = user.PostTrainingFeedbacks.FindIndex(x => x.CreatedOn.Date == DateTime.Today);
            if (index == -1)
                user.PostTrainingFeedbacks.Add(PostTrainingTest);
            else
                user.PostTrainingFeedbacks[index] = PostTrainingTest;
            PostTrainingLastUpdate = DateTime.Now;

            Context.Instance.CurrentUser = user;
            LocalFileStorage.LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);
        }

        /// <summary>
        /// Sends all three forms and merges them into the user only if every send succeeds. Unlike
        /// the single-form saves, it does not change the LastUpdate properties.
        /// </summary>
        public async Task<bool> SaveClubFeedback()
        {
            FeedbackRepository feedbackRepository = new FeedbackRepository();
            var fitnessTask = feedbackRepository.SendFitnessFeedback(FitnessStateTest);
            var workoutTask = feedbackRepository.SendWorkoutFeedback(WorkoutTest);
            var postTrainingTask = feedbackRepository.SendPostTrainingFeedback(PostTrainingTest);

            // Task.WhenAll returns the results in argument order, so index 0, 1 and 2 map to
            // fitness, workout and post-training. If any send throws, the await rethrows and none
            // of the flags are updated.
            var saveResults = await Task.WhenAll(fitnessTask, workoutTask, postTrainingTask);
            IsFitnessTabValid = saveResults[0];
            IsWorkoutTabValid = saveResults[1];
            IsPostTrainingTabValid = saveResults[2];

            // For example, fitness true, workout false and post-training true leaves two flags set
            // and returns false. Nothing is merged or saved locally, even though two forms already
            // reached the server.
            if (!IsFitnessTabValid || !IsWorkoutTabValid || !IsPostTrainingTabValid) { return false; }

            AuthRepository authRepository = new AuthRepository();
            var user = await authRepository.GetUserInformations();
            if(user == null) { return false; }

            // Each list is searched separately for today's entry, so each form is appended or
            // replaced on its own.
            var fitnessFeedbackIndex = user.FitnessStateFeedbacks.FindIndex(x => x.CreatedOn.Date == DateTime.Today);
            var workoutFeedbackIndex = user.WorkoutFeedbacks.FindIndex(x => x.CreatedOn.Date == DateTime.Today);
            var postTrainigFeedbackIndex = user.PostTrainingFeedbacks.FindIndex(x => x.CreatedOn.Date == DateTime.Today);

            if(fitnessFeedbackIndex == -1)
                user.FitnessStateFeedbacks.Add(FitnessStateTest);
            else
                user.FitnessStateFeedbacks[fitnessFeedbackIndex] = FitnessStateTest;


            if (workoutFeedbackIndex == -1)
                user.WorkoutFeedbacks.Add(WorkoutTest);
            else
                user.WorkoutFeedbacks[workoutFeedbackIndex] = WorkoutTest;


            if (postTrainigFeedbackIndex == -1)
                user.PostTrainingFeedbacks.Add(PostTrainingTest);
            else
                user.PostTrainingFeedbacks[postTrainigFeedbackIndex] = PostTrainingTest;


            Context.Instance.CurrentUser = user;
            LocalFileStorage.LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);
            return true;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Callers pass literal property names, so a renamed property must have its string changed
        /// too or bindings stop updating.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

}
