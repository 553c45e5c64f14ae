/*
 * Exercises the overtime grids, the repository filters and the SST helper call against a real
 * PostgreSQL database reached through WorkflowContext. A static constructor rebuilds and seeds the
 * database once per run. Every test reads that shared data through fresh contexts, so a test that
 * changes rows must restore them. The SST tests point the static SolutionPhysicalPath at different
 * folders, so each one sets it before calling the service.
 */
using DALTATO.ExtensionMethods.Paging;
using BLL.Workflow.AppServices.AdministrativeRequests;
using BLL.Workflow.AppServices.ProcessSST;
using DAL.Workflow;
using DAL.Workflow.ApplicationContext;
using Microsoft.EntityFrameworkCore;
using Models.Common_BasicData.Menus;
using Models.Shared;
using Models.Workflow;
using Models.Workflow.AdministrativeRequests.Dto;
using Models.Workflow.AdministrativeRequests.ReqData;
using Models.Workflow.ProcessSST;
using Models.Workflow.Resource;
using SST.Exceptions;
using Xunit;

public class WorkflowTests
{
    static WorkflowTests()
    {
        using var db = new WorkflowContext();
        // Dropping the database first means every run starts from exactly the seed below.
        db.Database.EnsureDeleted();
        db.Database.EnsureCreated();
        var (day, module, report) = (new DateTime(2026, 1, 5, 0, 0, 0, DateTimeKind.Utc), ModuleIdentifier.AdministrativeRequests, AccessPathType.Request_ReportResults);
        db.AddRange(new Menu(1, null, null), new Menu(2, 1, null), new Menu(3, 2, 1), new Menu(4, 2, 1), new MenuSetting(1, 1, null, "en"), new MenuSetting(2, 2, 1, "en"), new MenuSetting(3, 3, 2, "en"), new MenuSetting(4, 4, 2, "en"));
        db.AddRange(new User(1, "Alice"), new User(2, "Bob"), new Employee(1, 2), new Employee(2, null), new List_OF_Values(1, "Late"), new MainProcessRequestStepSetting(1, 1, "en", "Approval", "HR"));
        // Steps 11 and 13 are active and step 12 is inactive; their statuses differ so that each
        // filter keeps a distinct subset.
        db.AddRange(new MainProcessRequestStep(1, 11, true, false, "Approved"), new MainProcessRequestStep(2, 12, false, false, "Rejected"), new MainProcessRequestStep(3, 13, true, false, "New"));
        // Requests 1 and 3 share type 1, menu 3 and creator 1, request 2 differs in each of these,
        // and only request 1 has a violation type.
        db.AddRange(new OverTimeRequest(1, "OT-1", day, day, 1, 3, 11, 1, 1, "Emp One", 1), new OverTimeRequest(2, "OT-2", day, day, 2, 4, 12, 2, 2, "Emp Two", null), new OverTimeRequest(3, "OT-3", day, day, 1, 3, 13, 1, 1, "Emp One", null));
        // User 3's report path reaches menu 3 and user 4's reaches menu 99, which no request uses;
        // user 1 is a pending candidate for request 1 only.
        db.AddRange(new UserAccessPath(1, 3, module, report, 3), new UserAccessPath(2, 4, module, report, 99), new ModuleSetting(1, module, 0), new RequestCandidate(1, 1, module, 1, 1, TodoStatus.Pending));
        db.SaveChanges();
    }

    static OverTimeRequestAppService Service(int userId = 1) => new(new UnitOfWork(new WorkflowContext()), userId, "en");

    /// <summary>
    /// Awaiting the same task twice returns its stored result without running the query again; the
    /// output reads like "1,3 of 2".
    /// </summary>
    static async Task<string> Ids(Task<PagingResult<OverTimeRequestGridDto>> paging) => $"{string.Join(",", (await paging).Records.Select(x => x.RequestId))} of {(await paging).TotalCount}";

    static Task<string> Grid(RequestSearchDto search, int userId = 1) => Ids(Service(userId).OverTimeRequestGridGetPagingAsync(search));

    [Fact]
    public async Task GridShowsOnePageInTheUsersLanguage()
    {
        var page = await Service().OverTimeRequestGridGetPagingAsync(new RequestSearchDto());
        var (row, other) = (page.Records[0], page.Records[1]);
        Assert.Equal(("Approval", "HR", "Late", "Alice", "Emp One", 3), (row.StepName, row.CommitteeName, row.ViolationType, row.OrginatorName, row.Name, row.MenuId));
        Assert.Equal((RequestStatusType.Approved, true, TodoStatus.Pending, null, 3), (row.Status, row.IsActive, row.TodoStatus, other.TodoStatus, page.TotalCount));
    }

    [Fact]
    public async Task VerificationGridReadsTheReportResultsPath()
    {
        var search = new RequestSearchDto();
        Assert.Equal("1,2,3 of 3", await Ids(Service().OverTimeRequestVerificationGridGetPagingAsync(search)));
        Assert.Equal((1, AccessPathType.Request_ReportResults), (search.AssociationStatus, search.AccessPathType));
    }

    [Fact]
    public async Task RepositoryFiltersByTypeStatusAndCreator()
    {
        var service = Service();
        Assert.Equal(RequestStatusType.Approved, Assert.Single((await service.GetGridOverTimeRequestPaging(1, "Approved", 1, new PagingModel())).Records).Status);
        Assert.Equal("1,2,3 of 3", await Ids(service.GetGridOverTimeRequestPaging(0, "", 0, new PagingModel())));
        Assert.Equal("1,3 of 2", await Ids(service.GetGridOverTimeRequestPaging(1, null, 0, new PagingModel())));
        Assert.Equal("2 of 1", await Ids(service.GetGridOverTimeRequestPaging(0, "Rejected", 2, new PagingModel())));
    }

    [Fact]
    public async Task GridFiltersPagesAndShowsUserNameWhenFlagged()
    {
        // Only request 2's step is inactive, so only request 2 drops out.
        Assert.Equal("1,3 of 2", await Grid(new RequestSearchDto { ShowActiveOnly = true }));
        // User 3 keeps the menu-3 requests, user 4's path matches no menu and empties the page,
        // and user 1, with no report path, gets all three.
        Assert.Equal("1,3 of 2", await Grid(new RequestSearchDto { HasCandidateFilter = true }, 3));
        Assert.Equal(" of 0", await Grid(new RequestSearchDto { HasCandidateFilter = true }, 4));
        Assert.Equal("1,2,3 of 3", await Grid(new RequestSearchDto { HasCandidateFilter = true }));
        Assert.Equal("3 of 3", await Grid(new RequestSearchDto { PagingInfo = new PagingModel { PageNumber = 2, PageSize = 2 } }));
        var service = Service();
        service.ScreenFilter = x => x.Name == "Emp Two";
        Assert.Equal("2 of 1", await Ids(service.OverTimeRequestGridGetPagingAsync(new RequestSearchDto())));
        using var db = new WorkflowContext();
        db.Set<ModuleSetting>().ExecuteUpdate(x => x.SetProperty(s => s.ShowUserNameInGrid, (byte)1));
        // With the flag on, the expected name is Bob, the user linked to request 1's employee. The
        // flag is reset before the assertion, so a failed check still leaves it at 0 for later
        // tests.
        var name = (await Service().OverTimeRequestGridGetPagingAsync(new RequestSearchDto())).Records[0].Name;
        db.Set<ModuleSetting>().ExecuteUpdate(x => x.SetProperty(s => s.ShowUserNameInGrid, (byte)0));
        Assert.Equal("Bob", name);
    }

    [Fact]
    public void PassesTheTemplatesSerialToTheHelper()
    {
        AppConfiguration.SolutionPhysicalPath = AppContext.BaseDirectory;
        new SSTServicesCallAppService().SSTServicesExec(new SSTServicesDto { Action = "calc", EmployeeCode = "E7", Year = 2026, Month = 3 });
        // The last log line is expected to hold the value taken from the template, followed by the
        // action, code, year and month.
        Assert.Equal("1001 calc E7 2026 3", File.ReadLines(AppContext.BaseDirectory + "SSTServices.log").Last());
        Assert.False(File.Exists(AppContext.BaseDirectory + "Start.mdb"));
    }

    [Fact]
    public async Task MissingTemplateOrFailingHelperIsAConflict()
    {
        // A new empty folder, ending in a separator because paths are joined by concatenation,
        // holds neither the template nor the helper.
        var dir = AppConfiguration.SolutionPhysicalPath = Directory.CreateTempSubdirectory().FullName + "/";
        var error = Assert.Throws<ConflictException>(() => new SSTServicesCallAppService().SSTServicesExec(new SSTServicesDto()));
        Assert.Equal(ValidationMessageRes.MsgGeneralError, error.Message);
        File.Copy(AppContext.BaseDirectory + "Start.od", dir + "Start.od");
        // The helper script writes 99999 bytes to its output and exits with code 3, which the
        // service is expected to turn into a ConflictException; WaitAsync fails the test if this
        // takes longer than 30 seconds.
        File.WriteAllText(dir + "SSTServices.exe", "#!/bin/sh\nhead -c 99999 /dev/zero\nexit 3");
        File.SetUnixFileMode(dir + "SSTServices.exe", UnixFileMode.UserRead | UnixFileMode.UserExecute);
        await Assert.ThrowsAsync<ConflictException>(() => Task.Run(() => new SSTServicesCallAppService().SSTServicesExec(new SSTServicesDto())).WaitAsync(TimeSpan.FromSeconds(30)));
    }
}
