/*
 * Provides the shared base for request services: it holds the unit of work, the current user and
 * the language, and runs user-scoped lookups on access paths, module settings and request
 * candidates through the unit of work's context. Candidate and screen filters sit on the instance,
 * where derived services fill and apply them. Logging builds a user, module and time record, which
 * the extension appends to Workflow.log. The namespaces below also declare the contracts for the
 * paged overtime grids and for the SST call.
 */
using System.Linq.Expressions;
using BLL.BasicData.AppServices._HelperServices.Logging;
using DAL.Workflow._IRepositories;
using DAL.Workflow._IUnitOfWork;
using DAL.Workflow.ApplicationContext;
using DALTATO.ExtensionMethods.Paging;
using Models.Common_BasicData.Menus;
using Models.Shared;
using Models.Workflow;
using Models.Workflow.AdministrativeRequests.Dto;
using Models.Workflow.ProcessSST;

namespace BLL.Workflow.AppServices
{
    public class CandidateFilters { public List<int> AccessPath_ORG_Ids { get; set; } = new(); }

    public class WFCommonRequestFunctions(IUnitOfWork unitOfWork, int userId, string languageCode)
    {
        protected IUnitOfWork UnitOfWork => unitOfWork;
        public string LanguageCode => languageCode;
        public CandidateFilters CandidateFilters { get; } = new();
        /// <summary>The caller's screen filter over the grid rows; null applies none.</summary>
        public Expression<Func<OverTimeRequestGridDto, bool>> ScreenFilter { get; set; }

        /// <summary>
        /// Only builds the record, stamped with local time; nothing is written until it is passed
        /// to WriteToLogFile.
        /// </summary>
        protected LogFilter __check_main_module(ModuleIdentifier module, int subSubSystem) => new(userId, module, subSubSystem, DateTime.Now);

        protected void SetCandidateFilter_ForReport(ModuleIdentifier module)
        {
            // Replaces the list with the menu ids of this user's report-results paths for the
            // module, leaving it empty when there are none.
            CandidateFilters.AccessPath_ORG_Ids = unitOfWork.CreateORM<UserAccessPath>().Context.Set<UserAccessPath>()
                .Where(x => x.UserId == userId && x.ModuleId == module && x.AccessPathType == AccessPathType.Request_ReportResults).Select(x => x.MenuId).ToList();
        }

        protected byte GetShowUserNameInGridFlagValue(ModuleIdentifier module) =>
            unitOfWork.CreateORM<ModuleSetting>().Context.Set<ModuleSetting>().Where(x => x.ModuleId == module).Select(x => x.ShowUserNameInGrid).FirstOrDefault();

        /// <summary>
        /// The nullable cast makes a missing candidate row come back as null, where a plain
        /// FirstOrDefault would yield Pending, the enum's zero value.
        /// </summary>
        protected TodoStatus? GetCandidateRequestTodoStatus<T>(IRepository<T> dataAccess, ModuleIdentifier module, int subSubSystem, decimal id) =>
            dataAccess.Context.Set<RequestCandidate>().Where(x => x.UserId == userId && x.ModuleId == module && x.SubSubSystemId == subSubSystem && x.RequestId == id)
                .Select(x => (TodoStatus?)x.TodoStatus).FirstOrDefault();

        /// <summary>
        /// Takes the query by ref so that the filtered query replaces the caller's variable.
        /// </summary>
        protected void ApplyScreenFilter(ref IQueryable<OverTimeRequestGridDto> query)
        {
            if (ScreenFilter != null)
                query = query.Where(ScreenFilter);
        }
    }
}

namespace BLL.BasicData.AppServices._HelperServices.Logging
{
    public record LogFilter(int UserId, ModuleIdentifier Module, int SubSubSystem, DateTime Time);

    public static class LogDataExtensions
    {
        /// <summary>
        /// The path is built by plain concatenation, so SolutionPhysicalPath must end with a
        /// separator; the record's text form is appended as one line.
        /// </summary>
        public static void WriteToLogFile(this BLL.Workflow._IAppServices.ILogData logData, LogFilter logFilter) =>
            File.AppendAllText(AppConfiguration.SolutionPhysicalPath + "Workflow.log", logFilter + Environment.NewLine);
    }
}

namespace BLL.Workflow._IAppServices
{
    public interface ILogData { }
    public interface ISendMailData { }
}

namespace BLL.Workflow._IAppServices.AdministrativeRequests
{
    public interface IOverTimeRequestAppService
    {
        Task<PagingResult<OverTimeRequestGridDto>> OverTimeRequestGridGetPagingAsync(RequestSearchDto search);
        Task<PagingResult<OverTimeRequestGridDto>> OverTimeRequestVerificationGridGetPagingAsync(RequestSearchDto search);
        Task<PagingResult<OverTimeRequestGridDto>> GetGridOverTimeRequestPaging(int RequestTypeID, string ReqStatus, int CreatorUserID, PagingModel PagingModel);
    }
}

namespace BLL.Workflow._IAppServices.ProcessSST
{
    public interface ISSTServicesCallAppService { void SSTServicesExec(SSTServicesDto dto); }
}
