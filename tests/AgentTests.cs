/*
 * Runs the agent end to end. Each test seeds the store through Reset with NIELog entries, entity
 * rows, documents and users, runs a service or helper, then checks the stored states through
 * States and the indexed documents through Documents or a search. RunUntilDone drives the list
 * service (GlobalIndexListService) or the single service (GlobalIndexService). The last three
 * tests use the tester window, IndexData and IndexingServices directly.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AlneDex.GlobalIndex.Agent.Test;
using GlobalIndex.Agent.Indexing;
using GlobalIndex.Agent.Library;
using GlobalIndex.Agent.Service;
using GlobalIndex.Library.Index;
using GlobalIndex.Services.SearchService.Contracts;
using GlobalIndex.Services.SearchService.Host;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;
using static GlobalIndex.Tests.TestData;

namespace GlobalIndex.Tests
{
    public class AgentTests
    {
        [Fact]
        public void ListService_RecoversTakenEntriesAndIndexesRecordsWithTheirFilesAndUsers()
        {
            // Entry 1 starts in state 1, taken, and the stub's NIELogItemsToIndex takes only state
            // 0 entries, so entry 1 can reach state 2 only after recovery sets it back to 0; the
            // all-2 assertion shows that recovery ran.
            Reset(Log(1, 10, "Create", p_state: 1) + Log(2, 11, "Create")
                + Row(10, "Description='blue widgets' Type='Order' Scope='sales' Markets='EU US' CompanyCode='C1 C2' ResponsibleUserCode='u1' ExternalFiles='f1' UserCodes='u1 u2' GlobalIndexSearchVisibilityType='ReadOnly'")
                + Row(11, "Description='red gadgets' ExternalFiles='f2'")
                + "<User UserCode='u1' DisplayName='Ann Smith'/><Document DocumentFileId='f1' Type='text/plain'/><Document DocumentFileId='f2' Type='application/pdf'/>");
            // f1 and f2 are the ExternalFiles of rows 10 and 11. Their text, plain for f1 and a
            // one-page PDF built with PdfPig for f2, is what the searches for zeppelin and walrus
            // find below.
            File.WriteAllText("data/archive/f1", "zeppelin parts");
            PdfDocumentBuilder pdf = new PdfDocumentBuilder();
            pdf.AddPage(PageSize.A4).AddText("walrus ledger", 12, new PdfPoint(25, 700), pdf.AddStandard14Font(Standard14Font.Helvetica));
            File.WriteAllBytes("data/archive/f2", pdf.Build());

            RunUntilDone(new GlobalIndexListService());

            Assert.True(States().Values.All(p_state => p_state == 2));
            var order10 = Documents("Order10").Single();
            Assert.Equal("Order", order10.Get("Type"));
            Assert.Equal("Ann Smith", order10.Get("UserResponsible"));
            // The space-separated 'C1 C2' becomes two field values.
            Assert.Equal(new[] { "C1", "C2" }, order10.GetValues("CompanyCode"));
            Assert.Equal(new[] { "u1", "u2" }, order10.GetValues("UserCodes"));
            var service = new GlobalIndexSearchService();
            // C2, u2 and US are each the second value of their lists on row 10, so every list is
            // matched value by value.
            Assert.Equal("10", service.Search(new GlobalIndexSearchParameterDataContract { AllWords2Search = "zeppelin", CompanyCode = "C2", UserCode = "u2", Markets = "US", Scope = "sales", EndIdx = 10 }).MatchingResults.Single().NieId);
            Assert.Equal("11", service.Search(new GlobalIndexSearchParameterDataContract { AllWords2Search = "walrus", EndIdx = 10 }).MatchingResults.Single().NieId);
        }

        [Fact]
        public void ListService_UpdatesDeletesAndStoresEachFailureState()
        {
            // Entries 1 to 3 succeed. Entry 4 has no row. Entry 5 finds two rows for NIEId 14.
            // Entry 6's record points at the image/png file f3. Entry 7 is in class Bad.Item,
            // whose row's CreationDate 'not a date' makes the (DateTime?) cast in ToIndexData
            // throw a FormatException, so the bulk load for that class fails.
            Reset(Log(1, 10, "Update") + Log(2, 11, "Delete") + Log(3, 12, "Create") + Log(4, 13, "Create") + Log(5, 14, "Create") + Log(6, 15, "Create") + Log(7, 1, "Create", "Bad.Item")
                + Row(10, "Description='yellow widgets'") + Row(12, "Description='green tools'") + Row(14) + Row(14) + Row(15, "ExternalFiles='f3'")
                + Row(1, "CreationDate='not a date'", "Bad.Item") + "<Document DocumentFileId='f3' Type='image/png'/>");
            File.WriteAllText("data/archive/f3", "png");
            // Order12 is already indexed, so the single green tools document below shows that a
            // create replaces the old document rather than adding a second one.
            Index(new GlobalIndexItem { UniqueId = "Order10", Description = "blue widgets" }, new GlobalIndexItem { UniqueId = "Order11" }, new GlobalIndexItem { UniqueId = "Order12" });

            RunUntilDone(new GlobalIndexListService());

            // Indexed, not found, duplicate, a record's own error and its class's load error.
            Assert.Equal(new[] { 2, 2, 2, 4, 5, 3, 3 }, States().Values);
            Assert.Equal("yellow widgets", Documents("Order10").Single().Get("Description"));
            Assert.Empty(Documents("Order11"));
            Assert.Equal("green tools", Documents("Order12").Single().Get("Description"));
        }

        [Fact]
        public void SingleService_StoresSuccesSkipNotFoundAndSkipWithError()
        {
            // Modify has the same enum value as Update, so entry 2 indexes row 21. Entry 3 has no
            // row and ends in SkipNotFound, 4. The delete in class Order is expected to end in 3.
            // Entry 5 removes Order24.
            Reset(Log(1, 20, "Create") + Log(2, 21, "Modify") + Log(3, 22, "Create") + Log(4, 23, "Delete", "Order") + Log(5, 24, "Delete")
                + Row(20, "Description='first'") + Row(21) + Row(23, p_className: "Order"));
            Index(new GlobalIndexItem { UniqueId = "Order24" });

            RunUntilDone(new GlobalIndexService());

            Assert.Equal(new[] { 2, 2, 4, 3, 2 }, States().Values);
            Assert.Equal("first", Documents("Order20").Single().Get("Description"));
            Assert.Single(Documents("Order21"));
            Assert.Empty(Documents("Order24"));
        }

        [Fact]
        public void Tester_StartProcessesEntriesAndStopEndsTheLoop()
        {
            Reset(Log(1, 30, "Create") + Row(30));
            using (AgentTester tester = new AgentTester(new GlobalIndexListService()))
            {
                tester.Show();
                // The loop runs apart from the test thread, so WaitFor polls until entry 1 reaches
                // state 2.
                tester.Controls.OfType<Button>().Single(p_button => p_button.Text == "Start").PerformClick();
                WaitFor(() => States()[1] == 2);
                tester.Controls.OfType<Button>().Single(p_button => p_button.Text == "Stop").PerformClick();

                // After Stop the loop must not pass again: an entry added now is expected to still
                // be 0 half a second later.
                AddToStore(Log(2, 30, "Update"));
                Thread.Sleep(500);
                Assert.Equal(0, States()[2]);
            }
            Assert.Single(Documents("Order30"));
        }

        [Fact]
        public void IndexData_RefilledForAnotherItemKeepsOnlyThatItemsCodes()
        {
            Reset("");
            // One IndexData is filled for Order1 with user codes and then for Order2 without any.
            // The written document must carry only Order2's values, with AnyUser for its missing
            // user codes.
            IndexData indexData = new IndexData();
            indexData.FillFields(new GlobalIndexItem { UniqueId = "Order1", CompanyCode = "C1", AdditionalInfo = new GlobalIndexItemAdditionalInfo { UserCodes = "u1", GlobalIndexSearchType = "1" } });
            indexData.FillFields(new GlobalIndexItem { UniqueId = "Order2", CompanyCode = "C2" });
            indexData.FillDocument();
            GlobalIndexWriter writer = new GlobalIndexWriter();
            writer.IndexDocument(indexData.Document);
            writer.Commit();
            writer.CloseIndexWriter();

            Assert.Equal(new[] { "C2" }, Documents("Order2").Single().GetValues("CompanyCode"));
            Assert.Equal(new[] { "AnyUser" }, Documents("Order2").Single().GetValues("UserCodes"));
        }

        [Fact]
        public void IndexingServices_MarksTheNextEntryAndProcessesCreatesAndDeletes()
        {
            // Entry 7 is seeded first, yet 5 is handed out first because the stub takes the lowest
            // pending id. Once both are taken, the result is null.
            Reset(Log(7, 40, "Create") + Log(5, 41, "Delete") + Row(40));
            IndexingServices services = new IndexingServices();

            Assert.Equal(5L, services.MarkLogEntry2Index());
            Assert.Equal(7L, services.MarkLogEntry2Index());
            Assert.Null(services.MarkLogEntry2Index());

            // A delete yields an item with an empty UniqueId and still stores state 2.
            services.ProcessLogEntry2Index(5, out IndexOperations operation, out GlobalIndexItem item);
            Assert.Equal(IndexOperations.Delete, operation);
            Assert.Equal(string.Empty, item.UniqueId);
            Assert.Equal(2, States()[5]);

            services.ProcessLogEntry2Index(7, out operation, out item);
            Assert.Equal(IndexOperations.Create, operation);
            Assert.Equal("Order40", item.UniqueId);
            Assert.Equal(2, States()[7]);

            services.ProcessLogEntry2Index(99, out operation, out item);
            Assert.Equal(IndexOperations.None, operation);
            Assert.Null(item);
        }
    }
}
