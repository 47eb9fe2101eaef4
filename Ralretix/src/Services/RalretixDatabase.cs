/*
 * Wraps one SQLiteAsyncConnection; each method is a single async query whose task gives the row,
 * list or count of affected rows. The constructor blocks until all six tables exist, and creating
 * them leaves existing tables and their rows in place.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralretix.Models;
using SQLite;

namespace Ralretix.Services
{
    /// <summary>
    /// The app's local store: the chosen country, the session token, and the purchases, tickets,
    /// server time and profile last fetched, so the app can show them offline.
    /// </summary>
    public class RalretixDatabase
    {
        readonly SQLiteAsyncConnection _database;

        public RalretixDatabase(string dbPath)
        {
            _database = new SQLiteAsyncConnection(dbPath);
            // Wait blocks the calling thread; a failure surfaces as an AggregateException.
            _database.CreateTablesAsync(CreateFlags.None, typeof(Settings), typeof(Sale), typeof(Ticket), typeof(Token), typeof(TimeStamp), typeof(Profile)).Wait();
        }

        public Task<Settings> GetSettingsAsync() => _database.Table<Settings>().FirstOrDefaultAsync();

        /// <summary>
        /// InsertOrReplace keys on id, so saving settings with an id already stored overwrites that
        /// row.
        /// </summary>
        public Task<int> SaveSettingsAsync(Settings settings) => _database.InsertOrReplaceAsync(settings);

        public Task<Sale> GetSaleAsync(int id) => _database.Table<Sale>().Where(x => x.SaleId == id).FirstOrDefaultAsync();

        public Task<List<Sale>> GetSalesAsync() => _database.Table<Sale>().ToListAsync();

        /// <summary>
        /// OR REPLACE makes sales with a stored SaleId overwrite their rows, so refetched sales
        /// update in place; sales no longer returned stay until DeleteSalesAsync.
        /// </summary>
        public Task<int> SaveSalesAsync(List<Sale> sales) => _database.InsertAllAsync(sales, "OR REPLACE");

        public Task<int> DeleteSalesAsync() => _database.DeleteAllAsync<Sale>();

        public Task<int> SavralreTixsAsync(List<Ticket> tickets) => _database.InsertAllAsync(tickets, "OR REPLACE");

        /// <summary>
        /// Deletes only the given sale's tickets; other sales' cached tickets remain.
        /// </summary>
        public Task<int> DeletralreTixsAsync(int saleId) => _database.Table<Ticket>().DeleteAsync(x => x.SaleId == saleId);

        public Task<List<Ticket>> GetTicketsAsync(int saleId) => _database.Table<Ticket>().Where(x => x.SaleId == saleId).ToListAsync();

        /// <summary>
        /// Matches on SaleDescriptionId; a ticket never saved changes no row and the task gives 0.
        /// </summary>
        public Task<int> UpdatralreTixAsync(Ticket ticket) => _database.UpdateAsync(ticket);

        /// <summary>
        /// Tokens are only inserted, so the newest has the highest auto-increment id; null when
        /// none is saved.
        /// </summary>
        public Task<Token> GetTokenAsync() => _database.Table<Token>().OrderByDescending(x => x.id).FirstOrDefaultAsync();

        public Task<int> SaveTokenAsync(Token token) => _database.InsertAsync(token);

        public Task<int> DeleteTokenAsync() => _database.DeleteAllAsync<Token>();

        public Task<TimeStamp> GetTimeStampAsync() => _database.Table<TimeStamp>().FirstOrDefaultAsync();

        public Task<int> SaveTimestampAsync(TimeStamp timeStamp) => _database.InsertAsync(timeStamp);

        public Task<int> DeleteTimestampAsync() => _database.DeleteAllAsync<TimeStamp>();

        public Task<Profile> GetProfileAsync() => _database.Table<Profile>().FirstOrDefaultAsync();

        public Task<int> SaveProfileAsync(Profile profile) => _database.InsertAsync(profile);

        public Task<int> DeleteProfileAsync() => _database.DeleteAllAsync<Profile>();
    }
}
