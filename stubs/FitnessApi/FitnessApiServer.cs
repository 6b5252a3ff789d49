// Stand-in for the routes of the app's two REST backends (fitnessapi.example: Account, Activities, Summary, Business,
// CoachingPlan, Feedback, /token; api.trainingapp.example: rankings, Partnership, Subscriptions), as the app's
// repositories (Core/Repositories) call and read them. Routes match case-insensitively; bodies are Newtonsoft JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FitnessApi
{
    public static class FitnessApiServer
    {
        /// <summary>Builds the server on the --urls / ASPNETCORE_URLS address, http://127.0.0.1:5080 when none is given.</summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
            var app = builder.Build();
            var store = new Store();
            Map(app, store);
            return app;
        }

        static IResult Json(object value, int status = 200) =>
            Results.Content(JsonConvert.SerializeObject(value), "application/json", null, status);

        static IResult ModelState(Dictionary<string, string[]> errors) =>
            Json(new { Message = "The request is invalid.", ModelState = errors }, 400);

        /// <summary>
        /// Reads the body, then runs the handler under the store's lock with the caller found from the Bearer token.
        /// Without a valid token a protected route answers 401; a body that is not JSON answers 400.
        /// </summary>
        static RequestDelegate Api(Store store, Func<HttpContext, User, string, IResult> handler, bool anonymous = false) => async ctx =>
        {
            string body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            IResult result;
            lock (store)
            {
                var user = store.Caller(ctx.Request.Headers.Authorization);
                try
                {
                    result = user == null && !anonymous
                        ? Json(new { Message = "Authorization has been denied for this request." }, 401)
                        : handler(ctx, user, body);
                }
                catch (JsonException)
                {
                    result = Json(new { Message = "The request is invalid." }, 400);
                }
            }
            await result.ExecuteAsync(ctx);
        };

        static JObject Obj(string body) => JsonConvert.DeserializeObject<JObject>(body) ?? throw new JsonSerializationException("empty body");

        static IResult Token(Store store, User user) =>
            Json(new { access_token = store.IssueToken(user), token_type = "bearer", expires_in = 315360000, userName = user.Email });

        static void Map(WebApplication app, Store store)
        {
            // --- Accounts ---
            app.MapPost("/token", async ctx =>
            {
                var form = await ctx.Request.ReadFormAsync();
                IResult result;
                lock (store)
                {
                    var user = store.FindByEmail(form["username"]);
                    result = form["grant_type"] != "password" ? Json(new { error = "unsupported_grant_type" }, 400)
                        : user == null || !user.CheckPassword(form["password"])
                            ? Json(new { error = "invalid_grant", error_description = "L'adresse e-mail ou le mot de passe est incorrect." }, 400)
                            : Token(store, user);
                }
                await result.ExecuteAsync(ctx);
            });

            app.MapGet("/api/Account/loginWithToken", Api(store, (ctx, user, body) => Json(new { user.Id, user.Email })));

            app.MapPost("/api/Account/Register", Api(store, (ctx, anyone, body) =>
            {
                var dto = Obj(body);
                string email = ((string)dto["Email"])?.Trim(), password = (string)dto["Password"];
                var errors = new Dictionary<string, string[]>();
                if (string.IsNullOrEmpty(email) || !MailAddress.TryCreate(email, out _))
                    errors["model.Email"] = new[] { "L'adresse e-mail n'est pas valide." };
                else if (store.FindByEmail(email) != null)
                    errors["model.Email"] = new[] { $"L'adresse e-mail {email} est déjà utilisée." };
                if (string.IsNullOrEmpty(password) || password.Length < 6)
                    errors["model.Password"] = new[] { "Le mot de passe doit contenir au moins 6 caractères." };
                else if (password != (string)dto["ConfirmPassword"])
                    errors["model.ConfirmPassword"] = new[] { "Le mot de passe et sa confirmation ne correspondent pas." };
                if (errors.Count > 0) return ModelState(errors);

                var user = NewUser(dto, email);
                user.SetPassword(password);
                store.Users.Add(user);
                return Results.Ok();
            }, anonymous: true));

            // External sign-in: no provider can verify the token here, so the account is keyed on the provider and the
            // account key the sign-in stand-in hands over; the same key signs in again.
            IResult External(string provider, string key, string email, JObject dto)
            {
                if (string.IsNullOrEmpty(key)) return Json(new { Message = "External login failure." }, 400);
                if (!store.ExternalLogins.TryGetValue((provider, key), out var id))
                {
                    // Unverified, so it never joins an account it does not already sign in to.
                    if (string.IsNullOrEmpty(email) || store.FindByEmail(email) != null) return Json(new { Message = "External login failure." }, 400);
                    var user = NewUser(dto, email);
                    store.Users.Add(user);
                    store.ExternalLogins[(provider, key)] = id = user.Id;
                }
                return Token(store, store.Users.First(u => u.Id == id));
            }
            app.MapPost("/api/Account/RegisterExternalv2", Api(store, (ctx, anyone, body) =>
            {
                var dto = Obj(body);
                return External((string)dto["Provider"] ?? "Facebook", (string)dto["ExternalAccessToken"], (string)dto["UserName"], dto);
            }, anonymous: true));
            app.MapPost("/api/Account/RegisterGoogle", Api(store, (ctx, anyone, body) =>
            {
                var dto = Obj(body);
                return External("Google", (string)dto["ExternalAccessToken"], (string)dto["UserName"], dto);
            }, anonymous: true));
            app.MapPost("/api/Account/RegisterExternalApple", Api(store, (ctx, anyone, body) =>
            {
                var dto = Obj(body);
                return External("Apple", (string)dto["UserId"], (string)dto["Email"], dto);
            }, anonymous: true));
            app.MapGet("/api/Account/Obtainlocalaccesstoken", Api(store, (ctx, anyone, body) =>
                store.ExternalLogins.TryGetValue((ctx.Request.Query["provider"], ctx.Request.Query["externalAccessToken"]), out var id)
                    ? Token(store, store.Users.First(u => u.Id == id))
                    : Json(new { Message = "External user is not registered." }, 400), anonymous: true));

            app.MapGet("/api/Account/GetUser", Api(store, (ctx, user, body) => Json(store.UserDto(user))));

            app.MapPost("/api/Account/UpdateUser", Api(store, (ctx, user, body) =>
            {
                // Only the profile the user edits is taken; points, plan, VMA, subscriptions and business stay the server's.
                var dto = Obj(body);
                user.FirstName = (string)dto["FirstName"];
                user.LastName = (string)dto["LastName"];
                user.PublicUsername = (string)dto["PublicUsername"];
                user.Birthday = (DateTime?)dto["Birthday"] ?? default;
                user.Gender = (int?)dto["Gender"] ?? 0;
                user.Height = (int?)dto["Height"] ?? 0;
                user.Weight = (int?)dto["Weight"] ?? 0;
                user.WaistSize = (double?)dto["WaistSize"] ?? 0;
                user.RestingHeartRate = (double?)dto["RestingHeartRate"] ?? 0;
                if (dto["ProfilePictureBytes"]?.Type == JTokenType.String) user.ProfilePicture = dto["ProfilePictureBytes"].ToObject<byte[]>();
                user.AppVersion = (string)dto["AppVersion"] ?? user.AppVersion;
                user.Idiom = (string)dto["Idiom"] ?? user.Idiom;
                user.DeviceModel = (string)dto["DeviceModel"] ?? user.DeviceModel;
                user.OSVersion = (string)dto["OSVersion"] ?? user.OSVersion;
                return Json(store.UserDto(user));
            }));

            app.MapGet("/media/{name}", Api(store, (ctx, anyone, body) =>
            {
                var user = store.Users.FirstOrDefault(u => u.Id + ".jpg" == (string)ctx.Request.RouteValues["name"]);
                return user?.ProfilePicture == null ? Results.NotFound() : Results.Bytes(user.ProfilePicture, "image/jpeg");
            }, anonymous: true));

            app.MapPost("/api/Account/updatestepsfits", Api(store, (ctx, user, body) =>
            {
                var token = JsonConvert.DeserializeObject<JToken>(body);
                int steps = token is JObject o ? (int?)o["Steps"] ?? -1 : (int?)token ?? -1;
                if (steps < 0) return Json(new { Message = "The request is invalid." }, 400);
                user.StepsByDay[Store.Now.Date] = steps;
                return Results.Ok();
            }));

            // --- Fit reference tables ---
            app.MapGet("/api/Account/getfitranks", Api(store, (ctx, anyone, body) => Json(store.FitRanks), anonymous: true));
            app.MapGet("/api/Account/getfitpointsdistributions", Api(store, (ctx, anyone, body) => Json(store.FitPointsDistributions), anonymous: true));
            app.MapGet("/api/Account/getbonusfitpointsdistributions", Api(store, (ctx, anyone, body) =>
                Json(store.BonusPoints.Select(b => new { BonusEvent = b.Key, FitPoints = b.Value })), anonymous: true));
            // Placeholder rank icon (a 1x1 transparent PNG) for FitRankIconUri.
            app.MapGet("/static/ranks/{name}", () => Results.Bytes(Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="), "image/png"));

            // --- Rankings ---
            app.MapGet("/api/Account/Getcommunityranking", Api(store, (ctx, user, body) => Json(store.Ranking(user, default, false))));
            app.MapGet("/api/Account/Getcurrentmonthfitranking", Api(store, (ctx, user, body) =>
                Json(store.Ranking(user, new DateTime(Store.Now.Year, Store.Now.Month, 1), true))));

            // --- Activities ---
            app.MapPost("/api/Activities/SendActivity", Api(store, (ctx, user, body) =>
            {
                var activity = Obj(body);
                DateTime start = (DateTime?)activity["StartTime"] ?? default;
                int type = (int?)activity["ActivityType"] ?? 0;
                if (start == default) return Json(new { Message = "The request is invalid." }, 400);
                // The same session sent again (first test uploaded twice, retried history uploads) is not stored twice.
                var stored = store.ActivitiesOf(user).FirstOrDefault(a => a.StartTime == start && a.ActivityType == type);
                if (stored == null)
                {
                    stored = new StoredActivity { Id = store.NextActivityId++, UserId = user.Id, StartTime = start, ActivityType = type, Json = activity };
                    activity["Id"] = stored.Id;
                    activity["UserId"] = user.Id;
                    activity["IsSynced"] = true;
                    store.Activities.Add(stored);
                    int trainingId = (int?)activity["TrainingId"] ?? 0;
                    var training = user.Plan?.SelectMany(s => s["Trainings"]).FirstOrDefault(t => trainingId > 0 && (int)t["Id"] == trainingId);
                    if (training != null) { training["IsDone"] = true; training["ActivityId"] = stored.Id; }
                    // The server's own points, whatever the app put in the body; the user's total sums them.
                    activity["SessionFitPoints"] = store.SessionPoints(user, activity);
                }
                return Json(stored.Json);
            }));

            // Both casings the app uses (deleteactivities / deleteActivities) reach this route. Answers the ids still
            // pending: none, as unknown or foreign ids can never be deleted by a retry.
            app.MapPost("/api/Activities/deleteactivities", Api(store, (ctx, user, body) =>
            {
                var ids = JsonConvert.DeserializeObject<List<int>>(body) ?? new List<int>();
                store.Activities.RemoveAll(a => a.UserId == user.Id && ids.Contains(a.Id));
                return Json(new int[0]);
            }));

            app.MapGet("/api/Activities/getActivitiesIds", Api(store, (ctx, user, body) =>
                Json(store.ActivitiesOf(user).Select(a => a.Id).OrderBy(i => i))));

            app.MapPost("/api/Activities/getActivitiesV2", Api(store, (ctx, user, body) =>
            {
                var known = JsonConvert.DeserializeObject<List<int>>(body) ?? new List<int>();
                return Json(store.ActivitiesOf(user).Where(a => !known.Contains(a.Id)).OrderByDescending(a => a.StartTime).Select(a => a.Json));
            }));

            // One month per page: the month of the latest activity before the date, up to that date.
            app.MapGet("/api/Activities/GetActivitiesFromDate", Api(store, (ctx, user, body) =>
            {
                if (!long.TryParse(ctx.Request.Query["fromDateTicks"], out long ticks) || ticks < 0 || ticks > DateTime.MaxValue.Ticks)
                    return Json(new { Message = "The request is invalid." }, 400);
                var from = new DateTime(ticks);
                var latest = store.ActivitiesOf(user).Where(a => a.StartTime < from).OrderByDescending(a => a.StartTime).FirstOrDefault();
                if (latest == null) return Json(new object[0]);
                var monthStart = new DateTime(latest.StartTime.Year, latest.StartTime.Month, 1);
                return Json(store.ActivitiesOf(user).Where(a => a.StartTime >= monthStart && a.StartTime < from)
                    .OrderByDescending(a => a.StartTime).Select(a => a.Json));
            }));

            // No e-mail can leave this machine: the summary the server would mail is recorded.
            app.MapGet("/api/Summary/CreateOnDemandSummary", Api(store, (ctx, user, body) =>
            {
                var since = Store.Now.AddDays(-30);
                store.Requests.Add(new
                {
                    Kind = "Summary", UserId = user.Id, user.Email, On = Store.Now,
                    Activities = store.ActivitiesOf(user).Where(a => a.StartTime >= since).GroupBy(a => a.ActivityType)
                        .Select(g => new { ActivityType = g.Key, Count = g.Count(), Km = g.Sum(a => a.Km) }).ToList(),
                });
                return Results.Ok();
            }));

            // --- Business: licence codes are a licence check, refused always, so no user belongs to a business ---
            app.MapPost("/api/Business/SetBusiness", Api(store, (ctx, user, body) => Json(new { Message = 0 }, 404)));   // BusinessNotFound
            app.MapGet("/api/Business/GetTeams", Api(store, (ctx, user, body) => Json(new object[0])));
            app.MapPost("/api/Business/SetTeam", Api(store, (ctx, user, body) => Json(new { Message = 3 }, 400)));       // BusinessHasNoTeams
            // No e-mail can leave this machine: the report request is recorded and accepted, as the server would accept it.
            app.MapPost("/api/Business/GenerateWorkGeofencingReportPDF", Api(store, (ctx, user, body) =>
            {
                var range = Obj(body);
                store.Requests.Add(new { Kind = "WorkGeofencingReport", UserId = user.Id, user.Email, On = Store.Now,
                    StartDate = (DateTime?)range["StartDate"], EndDate = (DateTime?)range["EndDate"] });
                return Results.Ok();
            }));
            app.MapGet("/api/Business/GetBusinessRanking", Api(store, (ctx, user, body) => Json(new object[0])));

            // --- Coaching plan ---
            app.MapPost("/api/CoachingPlan/GenerateV3", Api(store, (ctx, user, body) =>
            {
                var requirements = Obj(body);
                var errors = CoachingPlan.Validate(requirements);
                if (errors.Count > 0) return ModelState(errors);
                user.Plan = CoachingPlan.Generate(requirements, () => store.NextPlanId++);
                user.Vma = (double)requirements["TestDistance"] * 10;
                return Results.Ok();
            }));
            app.MapGet("/api/CoachingPlan/GetCurrentSubCycleV2", Api(store, (ctx, user, body) =>
                store.CurrentSubCycle(user) is JObject subCycle ? Json(subCycle) : Results.NotFound()));
            app.MapDelete("/api/CoachingPlan/DisableCoachingPlan/{id}", Api(store, (ctx, user, body) =>
            {
                if (user.Plan == null || !user.Plan.Any(s => (string)s["Id"] == (string)ctx.Request.RouteValues["id"])) return Results.NotFound();
                user.Plan = null;
                return Results.Ok();
            }));
            app.MapGet("/api/CoachingPlan/GetCurrentPerformancePredictionV2", Api(store, (ctx, user, body) =>
                user.Vma <= 0 ? Results.NotFound()
                    : Json(CoachingPlan.Predictions(user.Vma, (DateTime?)store.CurrentSubCycle(user)?["ExpirationDate"] ?? Store.Now.Date.AddDays(28)))));

            // --- Feedback forms ---
            app.MapPost("/api/Feedback/SendFitnessStateFeedback", Api(store, (ctx, user, body) => Daily(user.FitnessStateFeedbacks, body, user)));
            app.MapPost("/api/Feedback/SendWorkoutFeedback", Api(store, (ctx, user, body) => Daily(user.WorkoutFeedbacks, body, user)));
            app.MapPost("/api/Feedback/SendPostTrainingFeedback", Api(store, (ctx, user, body) => Daily(user.PostTrainingFeedbacks, body, user)));
            app.MapPost("/api/Feedback/SendSeniorFitnessTestFeedback", Api(store, (ctx, user, body) =>
            {
                var test = Obj(body);
                if ((DateTime?)test["TestDate"] is not DateTime date || date == DateTime.MinValue) return Json(new { Message = "The request is invalid." }, 400);
                user.SeniorFitnessTests.RemoveAll(t => ((DateTime)t["TestDate"]).Date == date.Date);
                user.SeniorFitnessTests.Add(test);
                return Results.Ok();
            }));

            // --- Partner offers and subscriptions: billing and trials are refused, always ---
            app.MapGet("/api/Partnership/GetPartnerships", Api(store, (ctx, user, body) => Json(store.Partnerships)));
            app.MapPost("/api/Subscriptions/EnablePartnerTrialSubscriptionV2", Api(store, (ctx, user, body) => Json(new { Message = 1001 }, 400)));
            app.MapPost("/api/Subscriptions/InAppPurchase", Api(store, (ctx, user, body) => Json(new { Message = "Purchase could not be verified" }, 402)));
            app.MapPost("/api/Subscriptions/VerifyIAPSubscription", Api(store, (ctx, user, body) => Json(new { Message = "Store receipt could not be verified" }, 402)));
            app.MapPost("/api/Subscriptions/LinkSubscriptionToProductId", Api(store, (ctx, user, body) =>
                Json(new { Message = "No subscription to link the product to." }, 404)));
        }

        static IResult Daily(List<JObject> list, string body, User user)
        {
            Store.SaveDaily(list, Obj(body), user);
            return Results.Ok();
        }

        static User NewUser(JObject dto, string email) => new User
        {
            Email = email,
            AppVersion = (string)dto["AppVersion"], Idiom = (string)dto["Idiom"], DeviceModel = (string)dto["DeviceModel"], OSVersion = (string)dto["OSVersion"],
            Device = (string)dto["Device"] == "iOS" ? 1 : (string)dto["Device"] == "Android" ? 2 : 0,
        };
    }
}
