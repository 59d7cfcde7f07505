/*
 * Wraps the app's HTTP calls to the back-end API: a version check-in, a full refresh of the local
 * lookup tables, and two form uploads. Each public method first asks AuthService for a token and
 * writes it as the Bearer header on the shared HttpClient, so the header from the latest call
 * stays on the client for later requests. The lookup refresh finds its entity types by reflection,
 * downloads each list and replaces the matching SQLite table through LocalDatabaseService. The
 * check-in and upload methods turn a cancelled login, a non-success status or an exception into
 * null or false. The lookup refresh lets a failure propagate instead.
 */
using System.Collections;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Text.Json;
using mivalix.RenmeNex.App.LocalEntities;
using mivalix.RenmeNex.App.LocalEntities.Attributes;
using Microsoft.Maui.Devices;

namespace mivalix.RenmeNex.App.Services
{
    public class ApiService
    {
        /// <summary>
        /// The relative "api/..." paths used below resolve against this client's BaseAddress.
        /// </summary>
        private readonly HttpClient _http;
        private readonly AuthService _auth;
        private readonly LocalDatabaseService _db;

        public ApiService(HttpClient http, AuthService auth, LocalDatabaseService db)
        {
            _http = http;
            _auth = auth;
            _db = db;
        }

        public async Task<AppCheckInResult?> CheckInAsync()
        {
            var token = await _auth.AcquireTokenAsync();
            // AuthService reports a cancelled or failed login with this literal string rather than
            // an exception, so the value must be checked before it is used as a token.
            if (token == "CANCELLED")
                return null;

            _http.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", token);

            // Serialized with default System.Text.Json settings, so the property names go out
            // exactly as written here.
            var checkInData = new
            {
                AppVersion = "0.5.803d90a",
                Platform = DeviceInfo.Current.Platform.ToString(),
                DeviceModel = DeviceInfo.Current.Model
            };

            var json = new StringContent(
                JsonSerializer.Serialize(checkInData),
                Encoding.UTF8,
                "application/json"
            );

            try
            {
                var response = await _http.PostAsync("api/Lookups/CheckIn", json);

                if (!response.IsSuccessStatusCode)
                    return null;

                var content = await response.Content.ReadAsStringAsync();

                // Case-insensitive matching lets camelCase JSON fill the PascalCase properties of
                // AppCheckInResult.
                return JsonSerializer.Deserialize<AppCheckInResult>(
                    content,
                    new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });
            }
            catch
            {
                // Network, timeout and JSON errors give the same null as a refused check-in, so
                // callers cannot tell them apart.
                return null;
            }
        }

        /// <summary>
        /// Rebuilds every lookup table from the server. Progress is reported as text and as a
        /// fraction from 0 to 1, and both callbacks are optional. When the method returns, the
        /// result is true; any failure throws out of the loop instead.
        /// </summary>
        public async Task<bool> FetchAllLookupsAsync(
            Action<string> reportProgress = null,
            Action<double> reportNumericProgress = null)
        {
            var token = await _auth.AcquireTokenAsync();
            _http.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", token);

            // Candidates are concrete ILocalEntity classes in this assembly that carry
            // LookupEndpointAttribute directly (inherit false). Sorting by name gives a repeatable
            // download order and progress numbering.
            var dtoSimpleTypes = typeof(ILocalEntity).Assembly.GetTypes()
                .Where(t => typeof(ILocalEntity).IsAssignableFrom(t)
                    && t.IsClass && !t.IsAbstract
                    && t.GetCustomAttributes(typeof(LookupEndpointAttribute), false).Any())
                .OrderBy(t => t.Name)
                .ToList();

            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            int progressCounter = 0;

            foreach (var dtoType in dtoSimpleTypes)
            {
                progressCounter++;

                var lookupAttrib =
                    dtoType.GetCustomAttribute<LookupEndpointAttribute>();

                var endpoint = "api/Lookups/" + lookupAttrib.Endpoint;

                reportProgress?.Invoke(
                    $"Updating {progressCounter}/{dtoSimpleTypes.Count}: {dtoType.Name}...");

                // The fraction sent before each download is the share already finished. With 4
                // types, the first sends 0/4 = 0.0 and the last sends 3/4 = 0.75; the final 1 is
                // sent after the loop.
                reportNumericProgress?.Invoke(
                    (double)(progressCounter - 1) / dtoSimpleTypes.Count);

                var resultResponse =
                    await _http.GetAsync(endpoint);

                // A non-success status throws HttpRequestException and ends the refresh. Tables
                // already replaced keep their new rows, and the remaining tables stay as they
                // were.
                resultResponse.EnsureSuccessStatusCode();

                var json =
                    await resultResponse.Content.ReadAsStringAsync();

                // The element type is only known at run time, so List<dtoType> is built by
                // reflection to give the deserializer a concrete target.
                var listType =
                    typeof(List<>).MakeGenericType(dtoType);

                var deserialized =
                    JsonSerializer.Deserialize(json, listType, options);

                // DeleteAllAsync<T> is generic over the table type, so it is closed over dtoType
                // by reflection and its Task is awaited. The table is emptied before the insert,
                // so rows no longer returned by the server disappear locally.
                await (Task)typeof(LocalDatabaseService)
                    .GetMethod(nameof(LocalDatabaseService.DeleteAllAsync))
                    .MakeGenericMethod(dtoType)
                    .Invoke(_db, null);

                await _db.SaveLookupItemsAsync(deserialized);

                // The deserialized object is a List<dtoType>, so the cast to the non-generic IList
                // gives its item count.
                var count = ((IList)deserialized).Count;
                reportProgress?.Invoke(
                    $"{dtoType.Name} updated ({count} items)");
            }

            reportProgress?.Invoke("All lookups updated.");
            reportNumericProgress?.Invoke(1);

            return true;
        }

        /// <summary>
        /// Uploads a form and returns the id the server assigns. It returns null on a cancelled
        /// login, a non-success status, a reply without AssessmentId, or any exception.
        /// </summary>
        public async Task<int?> SendAssessmentFormAndGetIdAsync(Form form)
        {
            var token = await _auth.AcquireTokenAsync();
            if (token == "CANCELLED")
                return null;

            _http.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", token);

            // Only these five form fields are sent, and WhenWritingNull drops any of them that are
            // null from the JSON.
            var payload = JsonSerializer.Serialize(new
            {
                form.FormType,
                form.CompletionStatus,
                form.CreationDate,
                form.CompletionDate,
                form.FormJson
            }, new JsonSerializerOptions
            {
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            });

            try
            {
                var response = await _http.PostAsync(
                    "api/FormSync/SubmitForm",
                    new StringContent(payload, Encoding.UTF8, "application/json"));

                if (!response.IsSuccessStatusCode)
                    return null;

                var json = await response.Content.ReadAsStringAsync();
                var result = JsonSerializer.Deserialize<AssessmentSubmitResponse>(
                    json,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                // The ?. handles a body that deserializes to null.
                return result?.AssessmentId;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Performs the same upload but returns only whether the status was a success. Cancellation
        /// and exception text are reported through the optional callback. A null form throws before
        /// any login prompt.
        /// </summary>
        public async Task<bool> SendFormAsync(
            Form form,
            Action<string> reportProgress = null)
        {
            if (form == null)
                throw new ArgumentNullException(nameof(form));

            var token = await _auth.AcquireTokenAsync();
            if (token == "CANCELLED")
            {
                reportProgress?.Invoke("User Cancelled");
                return false;
            }

            _http.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", token);

            reportProgress?.Invoke(
                $"Uploading form {form.Id} ({form.FormType})...");

            var submit_content = new StringContent(
                JsonSerializer.Serialize(new
                {
                    form.FormType,
                    form.CompletionStatus,
                    form.CreationDate,
                    form.CompletionDate,
                    form.FormJson
                }, new JsonSerializerOptions
                {
                    DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
                }),
                Encoding.UTF8,
                "application/json");

            try
            {
                var response = await _http.PostAsync(
                    "api/FormSync/SubmitForm",
                    submit_content);

                // The response body is not read, and a non-success status gives false without any
                // progress message.
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                // ToString puts the whole exception, stack trace included, into the progress text.
                reportProgress?.Invoke(
                    $"Failed to send to api/FormSync/SubmitForm: {ex}");

                return false;
            }
        }

        public class AppCheckInResult
        {
            public bool IsCurrentVersion { get; set; }
            public string CurrentVersion { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Only AssessmentId is read from the submit reply; System.Text.Json ignores other JSON
        /// members by default.
        /// </summary>
        private class AssessmentSubmitResponse
        {
            public int? AssessmentId { get; set; }
        }
    }
}
