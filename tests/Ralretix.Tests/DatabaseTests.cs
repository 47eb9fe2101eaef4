/*
 * Checks the local database, each test on a new file. Settings saved twice under id 0 read back
 * with the later value. Deleting one sale's tickets and saving them again leaves another sale's
 * tickets alone. Updating one ticket leaves its sibling alone, and the token saved last is the one
 * read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ralretix.Models;
using Ralretix.Services;
using Xunit;

namespace Ralretix.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Each call makes a new temporary folder, so no two tests share a database file.
        /// </summary>
        static RalretixDatabase NewDatabase() =>
            new RalretixDatabase(Path.Combine(Directory.CreateTempSubdirectory("ralretix-db").FullName, "test.db3"));

        [Fact]
        public async Task SettingsStayOneRowWhateverIsSavedAgain()
        {
            var db = NewDatabase();
            await db.SaveSettingsAsync(new Settings { id = 0, countrySelected = "mx" });
            await db.SaveSettingsAsync(new Settings { id = 0, countrySelected = "co" });

            Assert.Equal("co", (await db.GetSettingsAsync()).countrySelected);
        }

        [Fact]
        public async Task SavingASalesTicketsReplacesThatSalesAndLeavesAnotherAlone()
        {
            var db = NewDatabase();
            // Sale 10 gets descriptions 1 and 2, and sale 20 gets description 3.
            await db.SavralreTixsAsync(new List<Ticket> { new Ticket { SaleDescriptionId = 1, SaleId = 10 }, new Ticket { SaleDescriptionId = 2, SaleId = 10 } });
            await db.SavralreTixsAsync(new List<Ticket> { new Ticket { SaleDescriptionId = 3, SaleId = 20 } });

            // After sale 10 is deleted and description 2 is saved again with seat B2, sale 10 must
            // hold only that ticket and sale 20 still its one ticket.
            await db.DeletralreTixsAsync(10);
            await db.SavralreTixsAsync(new List<Ticket> { new Ticket { SaleDescriptionId = 2, SaleId = 10, SeatLabel = "B2" } });

            Assert.Equal("B2", Assert.Single(await db.GetTicketsAsync(10)).SeatLabel);
            Assert.Equal(3, Assert.Single(await db.GetTicketsAsync(20)).SaleDescriptionId);
        }

        [Fact]
        public async Task UpdatingATicketChangesThatTicketOnly()
        {
            var db = NewDatabase();
            await db.SavralreTixsAsync(new List<Ticket> { new Ticket { SaleDescriptionId = 1, SaleId = 10, TransferStatus = -2 }, new Ticket { SaleDescriptionId = 2, SaleId = 10, TransferStatus = -2 } });

            // Only TransferStatus differs from the stored row with the same sale and description.
            // After ordering by description, the check expects -2 for description 1 and 0 for
            // description 2.
            await db.UpdatralreTixAsync(new Ticket { SaleDescriptionId = 2, SaleId = 10, TransferStatus = 0 });

            var tickets = (await db.GetTicketsAsync(10)).OrderBy(t => t.SaleDescriptionId).ToList();
            Assert.Equal(new[] { -2, 0 }, tickets.Select(t => t.TransferStatus));
        }

        [Fact]
        public async Task TheNewestTokenIsTheOneRead()
        {
            var db = NewDatabase();
            // Both tokens are saved with no id set; the read must give the one saved later.
            await db.SaveTokenAsync(new Token { access_token = "old" });
            await db.SaveTokenAsync(new Token { access_token = "new" });

            Assert.Equal("new", (await db.GetTokenAsync()).access_token);
        }
    }
}
