/*
 * A test host that runs Program against a fresh SQLite file per factory, seeds one department and
 * one user, and sends requests as that user through the UserId header. Insert, Find and Rows go
 * straight to the database, each through a new scope. Post and Get go over HTTP under api/BS/ and
 * throw on any non-success status.
 */
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BS.WebApi;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Migrations;

namespace NORNEZA.BS.WebApi.Tests
{
    /// <summary>
    /// Starts the real program on its own SQLite file, with one signed-in user.
    /// </summary>
    public class ApiFactory : WebApplicationFactory<Program>
    {
        /// <summary>
        /// A new file name per factory keeps test classes from sharing data. Dispose deletes the
        /// file.
        /// </summary>
        private readonly string dbPath = Path.Combine(Path.GetTempPath(), $"bs-test-{Guid.NewGuid():N}.db");

        /// <summary>
        /// Static, so every factory in the test run shares this organization ID.
        /// </summary>
        public static readonly Guid OrgId = Guid.NewGuid();

        public T_FM_DEPARTMENT Department { get; } = new T_FM_DEPARTMENT { ID = Guid.NewGuid(), NAME = "安全部", ORG_ID = OrgId };

        public T_FM_USER User { get; }

        public ApiFactory()
        {
            User = new T_FM_USER { ID = Guid.NewGuid(), NAME = "tester", DEPARTMENT_ID = Department.ID, ORG_ID = OrgId };
            // Reading Services here starts the host after ConfigureWebHost has set the connection
            // string, so the seeded rows land in this factory's file.
            Insert(Department, User);
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // Pooling=False lets closed connections release the file, so Dispose can delete it.
            builder.UseSetting("ConnectionStrings:Default", $"Data Source={dbPath};Pooling=False");
        }

        /// <summary>Inserts rows directly, as the platform's other modules would.</summary>
        public void Insert(params EntityBase[] rows)
        {
            using var scope = Services.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<MigrationContext>();
            // All rows are saved in one SaveChanges, so a failing row rolls back the whole batch.
            db.AddRange(rows);
            db.SaveChanges();
        }

        public T Find<T>(Guid id) where T : EntityBase
        {
            using var scope = Services.CreateScope();
            // Find returns null when no row has that key.
            return scope.ServiceProvider.GetRequiredService<MigrationContext>().Set<T>().Find(id);
        }

        /// <summary>Rows of one table that match, read directly.</summary>
        public List<T> Rows<T>(Expression<Func<T, bool>> where) where T : EntityBase
        {
            using var scope = Services.CreateScope();
            return scope.ServiceProvider.GetRequiredService<MigrationContext>().Set<T>().Where(where).ToList();
        }

        public HttpClient Client(Guid? userId = null)
        {
            var client = CreateClient();
            // When userId is not given, the seeded User is named in the header.
            client.DefaultRequestHeaders.Add("UserId", (userId ?? User.ID).ToString());
            return client;
        }

        public async Task<JObject> Post(string route, object body, Guid? userId = null)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = await Client(userId).PostAsync("api/BS/" + route, content);
            response.EnsureSuccessStatusCode();
            // JObject.Parse throws when the body is not a JSON object, for example an array.
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        public async Task<JObject> Get(string route, Guid? userId = null)
        {
            var response = await Client(userId).GetAsync("api/BS/" + route);
            response.EnsureSuccessStatusCode();
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        protected override void Dispose(bool disposing)
        {
            // Base disposal runs first and stops the host, so the file is closed before it is
            // deleted.
            base.Dispose(disposing);
            File.Delete(dbPath);
        }
    }
}
