/*
 * Posts four kinds of user feedback to the feedback API. Each method serializes its DTO to JSON
 * and posts it to its own endpoint under _repoUrl through the inherited httpClient. It returns
 * true only for a 2xx status and never reads the reply body. Serialization runs before the try
 * block, so an exception there reaches the caller, while network and status errors become false.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories.Base;
using Newtonsoft.Json;

namespace Lannetra.Core.Repositories
{
    public class FeedbackRepository : BaseRepository
    {
        readonly string _repoUrl = "https://fitnessapi.example/api/Feedback";

        /// <summary>
        /// Send Senior Fitness Test feedback data
        /// </summary>
        public async Task<bool> SendSSOFeedback(SeniorFitnessTestFeedbackDTO sso)
        {
            // A null DTO serializes to the JSON literal null and is still posted.
            var jsonBody = JsonConvert.SerializeObject(sso);

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");

            try
            {
                // The method name says SSO, but it posts to SendSeniorFitnessTestFeedback.
                HttpResponseMessage httpResponse = await httpClient.PostAsync(
                    System.IO.Path.Combine(_repoUrl, "SendSeniorFitnessTestFeedback"),
                    content
                );

                httpResponse.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Posts the FitnessStateFeedbackDTO to SendFitnessStateFeedback; the result reflects the
        /// HTTP status only.
        /// </summary>
        public async Task<bool> SendFitnessFeedback(FitnessStateFeedbackDTO fsf)
        {
            var jsonBody = JsonConvert.SerializeObject(fsf);

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(
                    System.IO.Path.Combine(_repoUrl, "SendFitnessStateFeedback"),
                    content
                );

                httpResponse.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Send workout info from user
        /// </summary>
        public async Task<bool> SendWorkoutFeedback(WorkoutFeedbackDTO wf)
        {
            // Same pattern, sent to SendWorkoutFeedback; a false result does not say whether the
            // network or the server refused.
            var jsonBody = JsonConvert.SerializeObject(wf);

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(
                    System.IO.Path.Combine(_repoUrl, "SendWorkoutFeedback"),
                    content
                );

                httpResponse.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Send post training survey results
        /// </summary>
        public async Task<bool> SendPostTrainingFeedback(PostTrainingFeedbackDTO spt)
        {
            // Same pattern, sent to SendPostTrainingFeedback.
            var jsonBody = JsonConvert.SerializeObject(spt);

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(
                    System.IO.Path.Combine(_repoUrl, "SendPostTrainingFeedback"),
                    content
                );

                httpResponse.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
