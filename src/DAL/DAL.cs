/*
 * Supplies the EF Core data layer on PostgreSQL. The context reads its connection string from the
 * environment and registers the entity records. A unit of work hands out repository wrappers that
 * all share the one context it was given. The overtime repository joins each request to its
 * current step, filters by type, status and creator, and returns one ordered page together with
 * the full count.
 */
using DAL.Workflow._IRepositories;
using DAL.Workflow._IRepositories.AdministrativeRequests;
using DALTATO.ExtensionMethods.Paging;
using DALTATO.ExtensionMethods.PagingIQueryable;
using DALTATO.ExtensionMethods.StringExtensions;
using Microsoft.EntityFrameworkCore;
using Models.Shared;
using Models.Workflow;
using Models.Workflow.AdministrativeRequests.Dto;
using Models.Workflow.AdministrativeRequests.ReqData;

namespace DAL.Workflow.ApplicationContext
{
    public static class AppConfiguration
    {
        /// <summary>The folder holding Start.od and SSTServices.exe; ends with a separator.</summary>
        public static string SolutionPhysicalPath { get; set; } = AppContext.BaseDirectory;

        /// <summary>
        /// Read on every access, so a change to WORKFLOW_DB applies to contexts configured
        /// afterwards; without it a local default is used.
        /// </summary>
        public static string ConnectionString => Environment.GetEnvironmentVariable("WORKFLOW_DB") ?? "Host=localhost;Database=workflow;Username=postgres;Password=postgres";
    }

    public class WorkflowContext : DbContext
    {
        protected override void OnConfiguring(DbContextOptionsBuilder options) => options.UseNpgsql(AppConfiguration.ConnectionString);

        protected override void OnModelCreating(ModelBuilder model)
        {
            foreach (var type in new[] { typeof(Menu), typeof(MenuSetting), typeof(MainProcessRequestStep), typeof(MainProcessRequestStepSetting), typeof(User), typeof(Employee),
                typeof(List_OF_Values), typeof(UserAccessPath), typeof(ModuleSetting), typeof(RequestCandidate), typeof(OverTimeRequest) })
                model.Entity(type);
        }
    }
}

namespace DAL.Workflow._IRepositories
{
    public interface IRepository<T> { DbContext Context { get; } }
}

namespace DAL.Workflow._IRepositories.AdministrativeRequests
{
    public interface IOverTimeRequestRepository
    {
        Task<PagingResult<OverTimeRequestGridDto>> GetGridOverTimeRequestPaging(int RequestTypeID, string ReqStatus, int CreatorUserID, PagingModel PagingModel);
    }
}

namespace DAL.Workflow._IUnitOfWork
{
    public interface IUnitOfWork
    {
        IRepository<T> CreateORM<T>();
        IOverTimeRequestRepository OverTimeRequestRepository { get; }
    }
}

namespace DAL.Workflow
{
    public record Repository<T>(DbContext Context) : IRepository<T>;

    public class UnitOfWork(DbContext context) : _IUnitOfWork.IUnitOfWork
    {
        /// <summary>
        /// Each call returns a new wrapper, yet all of them share this context and its tracked
        /// state; disposing the context stays with whoever created it.
        /// </summary>
        public IRepository<T> CreateORM<T>() => new Repository<T>(context);
        public IOverTimeRequestRepository OverTimeRequestRepository => new OverTimeRequestRepository(context);
    }

    public class OverTimeRequestRepository(DbContext context) : IOverTimeRequestRepository
    {
        /// <summary>A 0 or empty argument does not filter.</summary>
        public Task<PagingResult<OverTimeRequestGridDto>> GetGridOverTimeRequestPaging(int RequestTypeID, string ReqStatus, int CreatorUserID, PagingModel PagingModel)
        {
            var query = from request in context.Set<OverTimeRequest>()
                        join mainStep in context.Set<MainProcessRequestStep>() on request.CurrentRequestStepId equals mainStep.RequestStepId
                        where (RequestTypeID == 0 || request.RequestTypeId == RequestTypeID)
                           && (string.IsNullOrEmpty(ReqStatus) || mainStep.RequestStatus == ReqStatus)
                           && (CreatorUserID == 0 || request.OriginatorUserId == CreatorUserID)
                        select new OverTimeRequestGridDto
                        {
                            RequestId = request.Id, RequestNo = request.RequestNo, RequestDate = request.RequestDate, Name = request.EmployeeName, Date = request.Date, MenuId = request.MenuId,
                            Status = mainStep.RequestStatus.GetRequestStatusType(), IsActive = mainStep.IsActive, IsReturnedForRevision = mainStep.IsReturnedForRevision
                        };
            // Orders by RequestId ascending before paging, so page boundaries stay stable between
            // calls.
            return query.ApplyPagingAsync(PagingModel, x => x.RequestId);
        }
    }
}
