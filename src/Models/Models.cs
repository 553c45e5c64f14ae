/*
 * Declares the data shapes the workflow code passes around: enums for modules, statuses and access
 * paths, entity records mapped by the context, the search and grid DTOs for overtime requests, the
 * SST job arguments, a shared error message and the paging defaults.
 */
using Models.Common_BasicData.Menus;
using Models.Shared;

namespace Models.Workflow
{
    public enum ModuleIdentifier { AdministrativeRequests = 1 }
    public enum SubSubSystems { OverTimeRequest = 1 }
    public enum RequestAssociationStatusTypes { AssociatedWithInstance = 1 }
    /// <summary>
    /// Member names must match the RequestStatus text stored on steps, because the repository
    /// parses that text by name.
    /// </summary>
    public enum RequestStatusType { New, InProgress, Approved, Rejected }
    public enum TodoStatus { Pending, Done }

    public record Menu(int Id, int? ParentId, int? SubSubSystemTypeId);
    public record MenuSetting(int Id, int MenuId, int? ParentId, string LanguageCode);
    /// <summary>
    /// RequestStepId, not Id, is the value that OverTimeRequest.CurrentRequestStepId points to.
    /// </summary>
    public record MainProcessRequestStep(int Id, int RequestStepId, bool IsActive, bool IsReturnedForRevision, string RequestStatus);
    public record MainProcessRequestStepSetting(int Id, int MainProcessRequestStepId, string LanguageCode, string ActualStepName, string CommitteeName);
    public record User(int Id, string DisplayName);
    public record Employee(int Id, int? UserId);
    public record List_OF_Values(int Id, string Description);
    public record UserAccessPath(int Id, int UserId, ModuleIdentifier ModuleId, AccessPathType AccessPathType, int MenuId);
    public record ModuleSetting(int Id, ModuleIdentifier ModuleId, byte ShowUserNameInGrid);
    public record RequestCandidate(int Id, int UserId, ModuleIdentifier ModuleId, int SubSubSystemId, decimal RequestId, TodoStatus TodoStatus);
}

namespace Models.Workflow.AdministrativeRequests.ReqData
{
    public record OverTimeRequest(decimal Id, string RequestNo, DateTime RequestDate, DateTime Date, int RequestTypeId, int MenuId, int CurrentRequestStepId, int OriginatorUserId, int EmployeeId, string EmployeeName, int? ViolationTypeId);
}

namespace Models.Workflow.AdministrativeRequests.Dto
{
    /// <summary>
    /// PagingInfo starts as page 1 of size 10; the verification grid writes AssociationStatus and
    /// AccessPathType back into the object it is given, as the tests check.
    /// </summary>
    public class RequestSearchDto
    {
        public bool ShowActiveOnly { get; set; } public bool HasCandidateFilter { get; set; } public PagingModel PagingInfo { get; set; } = new();
        public byte AssociationStatus { get; set; } public AccessPathType AccessPathType { get; set; }
    }

    public class OverTimeRequestGridDto
    {
        public decimal RequestId { get; set; } public string RequestNo { get; set; } public DateTime RequestDate { get; set; } public string Name { get; set; } public DateTime Date { get; set; }
        public string ViolationType { get; set; } public string StepName { get; set; } public string CommitteeName { get; set; } public string OrginatorName { get; set; }
        public RequestStatusType Status { get; set; } public bool IsActive { get; set; } public bool IsReturnedForRevision { get; set; } public TodoStatus? TodoStatus { get; set; } public int MenuId { get; set; }
    }
}

namespace Models.Workflow.ProcessSST
{
    public class SSTServicesDto { public string Action { get; set; } public string EmployeeCode { get; set; } public int Year { get; set; } public int Month { get; set; } }
}

namespace Models.Workflow.Resource
{
    public static class ValidationMessageRes { public const string MsgGeneralError = "A general error occurred, please try again later."; }
}

namespace Models.Common_BasicData.Menus
{
    public enum AccessPathType { Request_ReportResults = 1 }
}

namespace Models.Shared
{
    /// <summary>
    /// Pages are numbered from 1; the paging helper skips (PageNumber - 1) * PageSize rows.
    /// </summary>
    public class PagingModel { public int PageNumber { get; set; } = 1; public int PageSize { get; set; } = 10; }
}
