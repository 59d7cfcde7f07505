/*
 * Wraps a single SQLite async connection that holds one table per ILocalEntity class, with forms
 * stored as JSON text inside Form rows. Tables are created by scanning the assembly, and
 * ApiService replaces lookup tables in bulk. The form services read and write Form rows through
 * GetForm<T>, GetFormWrapper and AddOrEdit.
 */
using mivalix.RenmeNex.App.LocalEntities;
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace mivalix.RenmeNex.App.Services
{
    public class LocalDatabaseService
    {
        private readonly SQLiteAsyncConnection localDb;

        public LocalDatabaseService(string dbPath)
        {
            // DateTime values are stored as tick counts, so an existing database file depends on
            // this setting staying the same.
            localDb = new SQLiteAsyncConnection(dbPath, storeDateTimeAsTicks:true);
        }

        /// <summary>
        /// Must run before other calls use the tables. Each concrete ILocalEntity class gets a
        /// table. A failure on one type is written to the console and skipped, so the other tables
        /// are still created.
        /// </summary>
        public async Task InitializeTablesAsync()
        {
            var list = typeof(ILocalEntity).Assembly.GetTypes()
                .Where(t => typeof(ILocalEntity).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .ToList();

            foreach (var t in list)
            {
                try
                {
                    await localDb.CreateTableAsync(t);
                } catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        public async Task<int> SaveForm(Form form)
        {
            return await localDb.InsertOrReplaceAsync(form);
        }

        /// <summary>
        /// Takes the untyped list built by ApiService. Each element is written with its own
        /// InsertOrReplace, and sqlite-net picks the table from the element's runtime type. A
        /// non-enumerable argument throws ArgumentException.
        /// </summary>
        public async Task SaveLookupItemsAsync(object items)
        {
            if (items is IEnumerable enumerable)
            {
                foreach (var item in enumerable)
                {
                    await localDb.InsertOrReplaceAsync(item);
                }
            }
            else
                throw new ArgumentException("Items must be an IEnumerable", nameof(items));
            
        }

        public async Task DeleteAllAsync<T>() where T : new()
        {
            await localDb.DeleteAllAsync<T>();
        }

        public async Task DeleteFormAsync(int formId)
        {
            await localDb.DeleteAsync<Form>(formId);
        }

        /// <summary>
        /// When the query throws, for example for a type that has no table, this returns null
        /// instead of rethrowing. Callers must therefore handle null as well as an empty list.
        /// </summary>
        public async Task<List<T>> GetAllAsync<T>() where T : new()
        {
            try
            {
                return await localDb.Table<T>().ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        public async Task<List<Form>> GetAllFormsAsync()
        {
            return await localDb.Table<Form>().ToListAsync();
        }

        public async Task<List<Form>> GetFormsByType(string formType)
        { 
            return await localDb.Table<Form>().Where(x => x.FormType == formType).ToListAsync();
        }
        /// <summary>
        /// Returns null when no Form row has this id; BaseFormService.GetForm treats such a form as
        /// new.
        /// </summary>
        public async Task<Form> GetFormWrapper(int formId)
        {
            return await localDb.Table<Form>().Where(x => x.Id == formId).FirstOrDefaultAsync();

        }

        /// <summary>
        /// Reads the Form row and deserializes its FormJson as T. The row must exist, because the
        /// result of FirstOrDefaultAsync is dereferenced directly.
        /// </summary>
        public async Task<T> GetForm<T>(int formId) where T : new()
        {
            return JsonSerializer.Deserialize<T>((await localDb.Table<Form>().Where(x => x.Id == formId).FirstOrDefaultAsync()).FormJson);
        }

        public async Task<T> Get<T>(int Id) where T : ILocalEntity, new()
        {
            return await localDb.Table<T>().Where(x => x.Id == Id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// InsertOrReplace overwrites any row with the same primary key. The method returns the
        /// entity's Id when exactly one row was written and 0 otherwise. It reads entity.Id.Value
        /// after the write, so the entity must carry an id by then.
        /// </summary>
        internal async Task<int> AddOrEdit<T>(T entity) where T : ILocalEntity
        {
            int result = await localDb.InsertOrReplaceAsync(entity);
            return result == 1 ? entity.Id.Value : 0;
        }

        /// <summary>
        /// Matches on IdInitial rather than the numeric key; if several rows share it, the first
        /// one returned wins.
        /// </summary>
        internal async Task<ServiceUser> GetServiceUser(string idInitial)
        {
            return await localDb.Table<ServiceUser>().Where(x => x.IdInitial == idInitial).FirstOrDefaultAsync();

        }

        internal async Task<ServiceUser> GetServiceUser(int Id)
        {
            return await localDb.Table<ServiceUser>().Where(x => x.Id == Id).FirstOrDefaultAsync();

        }

        internal async Task<ReferrerOrg> GetReferrerOrg(int Id)
        {
            return await localDb.Table<ReferrerOrg>().Where(x => x.Id == Id).FirstOrDefaultAsync();

        }

        internal async Task<Referrer> GetReferrer(int Id)
        {
            return await localDb.Table<Referrer>().Where(x => x.Id == Id).FirstOrDefaultAsync();

        }
    }
}
