// Does the host's part: creates the DbContext, the unit of work and the services, and runs the job that the first argument names.
using System;
using System.Linq;
using System.Text.Json;
using BLL.Workflow.AppServices.AdministrativeRequests;
using BLL.Workflow.AppServices.ProcessSST;
using DAL.Workflow;
using DAL.Workflow.ApplicationContext;
using Models.Shared;
using Models.Workflow.AdministrativeRequests.Dto;
using Models.Workflow.ProcessSST;

// Runs one command-line job against the workflow services. "sst" hands four arguments to the SST
// helper service and reports its log file. grid, verification and repository open the database,
// run a paged overtime-request query and print each row as JSON, followed by the total count.
// Missing or malformed arguments and unknown commands all end in the usage line.
try
{
    if (args[0] == "sst")
    {
        // A non-numeric year or month throws here, outside the inner try, so it reaches the outer
        // usage handler instead of printing an error.
        var dto = new SSTServicesDto { Action = args[1], EmployeeCode = args[2], Year = int.Parse(args[3]), Month = int.Parse(args[4]) };
        try { new SSTServicesCallAppService().SSTServicesExec(dto); Console.WriteLine($"see {AppConfiguration.SolutionPhysicalPath}SSTServices.log"); }
        catch (Exception e) { Console.WriteLine($"error: {e.Message}"); }
        return;
    }
    using var db = new WorkflowContext();
    db.Database.EnsureCreated();
    var unitOfWork = new UnitOfWork(db);
    OverTimeRequestAppService Service() => new(unitOfWork, int.Parse(args[1]), args[2]);
    // Numeric arguments after the third give the page number and size, with 1 and 10 appended as
    // fallbacks: no numbers gives page 1 of size 10, while a single "5" gives [5, 1, 10], so page
    // 5 with size 1.
    var numbers = args.Skip(3).Where(x => int.TryParse(x, out _)).Select(int.Parse).Concat([1, 10]).ToArray();
    var search = new RequestSearchDto { ShowActiveOnly = args.Contains("activeOnly"), HasCandidateFilter = args.Contains("candidate"), PagingInfo = new PagingModel { PageNumber = numbers[0], PageSize = numbers[1] } };
    var page = await (args[0] switch
    {
        "grid" => Service().OverTimeRequestGridGetPagingAsync(search),
        "verification" => Service().OverTimeRequestVerificationGridGetPagingAsync(search),
        "repository" => new OverTimeRequestAppService(unitOfWork, 0, "").GetGridOverTimeRequestPaging(int.Parse(args[1]), args[2], int.Parse(args[3]), new PagingModel()),
        _ => throw new FormatException()
    });
    foreach (var row in page.Records)
        Console.WriteLine(JsonSerializer.Serialize(row));
    Console.WriteLine($"total: {page.TotalCount}");
}
catch (Exception e) when (e is IndexOutOfRangeException or FormatException)
{
    Console.WriteLine("usage: grid|verification <userId> <lang> [activeOnly] [candidate] [page] [size] | repository <type> <status> <creatorUserId> | sst <action> <employeeCode> <year> <month>");
}
