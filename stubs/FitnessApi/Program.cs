// Stand-in for the app's two REST backends, https://fitnessapi.example and https://api.trainingapp.example:
// one in-memory ASP.NET Core minimal API serving both hosts' routes (their paths never collide) on a loopback
// address, with bodies read and written by Newtonsoft.Json as the app's repositories do. Licence and billing
// checks (company licence codes, store purchases and receipts, partner trials) are refused, always.
// Start: dotnet FitnessApi.dll [--urls http://127.0.0.1:<port>] (or ASPNETCORE_URLS); default http://127.0.0.1:5080.
using FitnessApi;

await FitnessApiServer.Create(args).RunAsync();
