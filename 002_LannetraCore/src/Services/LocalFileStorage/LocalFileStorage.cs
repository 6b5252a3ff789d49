/*
 * Stores the signed-in user's profile, coaching plan, stress-test requirements and a list of
 * activity ids pending deletion as JSON files, at paths taken from Configuration, through one
 * lazily created shared instance. The three loaders return null when their file is missing or
 * cannot be read or converted. The three savers write the object, or delete the file when given
 * null. LoadUserProfile also updates Context.Instance.CurrentUser. The pending-id list is read and
 * rewritten whole as a JSON array, and DisconnectUser removes all four files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lannetra.Core.Configuration;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Dto;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lannetra.Core.Services.LocalFileStorage
{
    public class LocalFileStorage
    {


        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static LocalFileStorage _instance;
        public static LocalFileStorage Instance
        {
            // The first read creates the instance, and later reads return that same object.
            get { return _instance ?? (_instance = new LocalFileStorage()); }
        }



        /// <summary>
        /// Carica i dati dell'utente memorizzati in locale
        /// </summary>
        /// <returns></returns>
        public UserDTO LoadUserProfile()
        {

            try
            {
                // A missing file returns null before Context.Instance.CurrentUser is touched, so
                // the current user keeps whatever value it already had.
                if (!File.Exists(Configuration.Configuration.UserProfilePath))
                {
                    return null;
                }

                JObject loadedPerson = JObject.Parse(File.ReadAllText(Configuration.Configuration.UserProfilePath));

                UserDTO user = loadedPerson.ToObject<UserDTO>();

                // A successful load also makes this profile the current user in the shared
                // context.
                Context.Instance.CurrentUser = user;
                return user;
            }
            catch (Exception)
            {
                // Any read, parse or conversion failure clears the current user as well as
                // returning null.
                Context.Instance.CurrentUser = null;
                return null;
            }
        }

        /// <summary>
        /// Salva i dati dell'utente in locale
        /// </summary>
        /// <param name="user"></param>
        public void SaveUserProfile(UserDTO user)
        {

            try
            {
                // A null user removes the stored profile instead of writing, so a later
                // LoadUserProfile returns null.
                if (user != null)
                {
                    JObject updatedPersonJObject = JObject.FromObject(user);
                    // Replaces the whole file with the indented JSON produced by
                    // JObject.ToString().
                    File.WriteAllText(Configuration.Configuration.UserProfilePath, updatedPersonJObject.ToString());
                }
                else
                {
                    //if user is null we disconnect.
                    File.Delete(Configuration.Configuration.UserProfilePath);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Carica il coaching plan memorizzato in locale
        /// </summary>
        /// <returns></returns>
        public SubCycleDTO LoadCoachingPlan()
        {
            try
            {
                // Unlike LoadUserProfile, this loader leaves the shared context unchanged.
                if (!File.Exists(Configuration.Configuration.CoachingPlanPath))
                {
                    return null;
                }

                JObject loadedSubCycle = JObject.Parse(File.ReadAllText(Configuration.Configuration.CoachingPlanPath));

                SubCycleDTO subCycle = loadedSubCycle.ToObject<SubCycleDTO>();

                return subCycle;
            }
            catch (Exception ex)
            {
                // Malformed or unreadable content gives the same null as a missing file, so
                // callers cannot tell the two apart.
                return null;

            }
        }
        /// <summary>
        /// Salva il CoachingPlan in locale
        /// </summary>
        /// <param name="subCycle"></param>
        /// <returns></returns>
        public bool SaveCoachingPlan(SubCycleDTO subCycle)
        {
            try
            {
                if (subCycle != null)
                {
                    JObject updatedSubCycle = JObject.FromObject(subCycle);
                    File.WriteAllText(Configuration.Configuration.CoachingPlanPath, updatedSubCycle.ToString());
                }
                else
                {
                    //if subCycle is null we disconnect.
                    File.Delete(Configuration.Configuration.CoachingPlanPath);
                }
                // True means the file was written or deleted; false means serialization or file
                // access threw.
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Carica i requisiti dell' ultimo stresstest memorizzati in locale
        /// </summary>
        /// <returns></returns>
        public CoachingPlanRequirementsDTO LoadFirstStressTest()
        {
            try
            {
                // Same missing-file rule as the other loaders: no file means no stored
                // requirements.
                if (!File.Exists(Configuration.Configuration.StressTestPath))
                {
                    return null;
                }

                JObject loadedStressTest = JObject.Parse(File.ReadAllText(Configuration.Configuration.StressTestPath));

                CoachingPlanRequirementsDTO stressTest = loadedStressTest.ToObject<CoachingPlanRequirementsDTO>();

                return stressTest;
            }
            catch (Exception ex)
            {
                return null;

            }
        }
        /// <summary>
        /// Salva i requisiti dell' ultimo stresstest in locale
        /// </summary>
        /// <param name="requirements"></param>
        /// <returns></returns>
        public bool SaveFirstStressTest(CoachingPlanRequirementsDTO requirements)
        {
            try
            {
                if (requirements != null)
                {
                    JObject updatedRequirements = JObject.FromObject(requirements);
                    File.WriteAllText(Configuration.Configuration.StressTestPath, updatedRequirements.ToString());
                }
                else
                {
                    //if requirements is null we delete the file.
                    File.Delete(Configuration.Configuration.StressTestPath);
                }
                // Returns the same success flag as SaveCoachingPlan.
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        

        public void AddActivityIdToDelete(int id)
        {
            // Starts empty so the first call creates the file as a one-element array; for example,
            // adding 7 with no file present writes [7].
            var idList = new List<int>();
            if (File.Exists(Configuration.Configuration.DeleteActivitiesPath))
            {
                string json = File.ReadAllText(Configuration.Configuration.DeleteActivitiesPath);
                // Existing content replaces the empty list, so adding 3 to a file holding [7]
                // writes [7,3]. Duplicate ids are kept, and no exception here is caught, so errors
                // reach the caller.
                idList = JsonConvert.DeserializeObject<List<int>>(json);
            }

            idList.Add(id);
            File.WriteAllText(Configuration.Configuration.DeleteActivitiesPath, JsonConvert.SerializeObject(idList));
        }


        public void ReplaceActivityIdsToDelete(List<int> ids)
        {
            // Overwrites the stored list wholesale; an empty list is written as [].
            File.WriteAllText(Configuration.Configuration.DeleteActivitiesPath, JsonConvert.SerializeObject(ids));


        }

        public List<int> RetrieveActivityIdToDelete()
        {
            // No file means nothing is pending, reported as a new empty list.
            if (!File.Exists(Configuration.Configuration.DeleteActivitiesPath)) return new List<int>();

            try
            {
                string json = File.ReadAllText(Configuration.Configuration.DeleteActivitiesPath);
                return JsonConvert.DeserializeObject<List<int>>(json);

            }
            catch
            {
                // Unreadable or malformed content is also reported as an empty list.
                return new List<int>();
            }



        }

        /// <summary>
        /// Cancella tutti i dati presenti in locale dell'utente connesso. Utilizzo in eventuale disconnect o cambio utente.
        /// </summary>
        public void DisconnectUser()
        {
            // Each file is checked before it is deleted, so missing ones are skipped. These are
            // the same four paths that the Save and Add methods write to.
            if (File.Exists(Configuration.Configuration.UserProfilePath))
            {
                File.Delete(Configuration.Configuration.UserProfilePath);
            }
            if (File.Exists(Configuration.Configuration.CoachingPlanPath))
            {
                File.Delete(Configuration.Configuration.CoachingPlanPath);
            }
            if (File.Exists(Configuration.Configuration.DeleteActivitiesPath))
            {
                File.Delete(Configuration.Configuration.DeleteActivitiesPath);
            }
            if (File.Exists(Configuration.Configuration.StressTestPath))
            {
                File.Delete(Configuration.Configuration.StressTestPath);
            }
        }

    }
}
