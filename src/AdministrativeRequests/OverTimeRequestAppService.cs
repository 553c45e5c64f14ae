/*
 * Returns one page of overtime requests for the administrative-requests grid, or for the
 * verification grid through the second method, which presets two fields on the search object and
 * then delegates. The first method writes the module access check to the log and sets the
 * candidate filter. It then loads the overtime menus the caller may reach and builds a query that
 * joins each request to its current main step, employee, originator, violation type and step
 * names. Screen and menu filters are applied, the results are paged by request id, and each
 * returned row gets its to-do status through a separate lookup.
 */
using AutoMapper;
using BLL.BasicData.AppServices._HelperServices.Logging;
using BLL.Workflow._IAppServices;
using BLL.Workflow._IAppServices.AdministrativeRequests;
using DAL.Workflow;
using Microsoft.EntityFrameworkCore;
using Models.Workflow;
using Models.Workflow.AdministrativeRequests.Dto;
using Models.Workflow.AdministrativeRequests.ReqData;
using SharedKernel._HelperServices.SourceServices;
using DALTATO.ExtensionMethods.PagingIQueryable;
using DALTATO.ExtensionMethods.StringExtensions;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace BLL.Workflow.AppServices.AdministrativeRequests
{
    public partial class OverTimeRequestAppService : WFCommonRequestFunctions, IOverTimeRequestAppService, ILogData, ISendMailData
    {
        public async Task<DALTATO.ExtensionMethods.Paging.PagingResult<OverTimeRequestGridDto>> OverTimeRequestGridGetPagingAsync(RequestSearchDto search)
        {
            // The result of the main-module check is only written to the log here, and execution
            // continues whatever it holds.
            var logFilter = __check_main_module(ModuleIdentifier.AdministrativeRequests, subSubSystem: SubSubSystems.OverTimeRequest.ToMenuIdentifier());
            this.WriteToLogFile(logFilter);

            // This runs before CandidateFilters.AccessPath_ORG_Ids is read in the menu query
            // below.
            this.SetCandidateFilter_ForReport(ModuleIdentifier.AdministrativeRequests);

            // When this flag is 0 the grid shows request.EmployeeName, and otherwise it shows the
            // benefactor's display name, falling back to EmployeeName when the benefactor id is
            // -1.
            byte displayUserName = GetShowUserNameInGridFlagValue(ModuleIdentifier.AdministrativeRequests);
            var dataAccess = this.UnitOfWork.CreateORM<OverTimeRequest>();

            // This is invoked only for the records of the returned page, so it costs one lookup
            // per displayed row.
            var fnCheckCandidate = new Func<decimal, TodoStatus?>(id =>
            {
                return GetCandidateRequestTodoStatus(dataAccess, ModuleIdentifier.AdministrativeRequests, SubSubSystems.OverTimeRequest.ToMenuIdentifier(), id);
            });

            // The inner joins take a menu's own setting, its parent's and its grandparent's, all
            // in the current language, so a menu missing any of the three settings in that
            // language is dropped.
            var qry = from menu in dataAccess.Context.Set<Menu>()
                      join setting in dataAccess.Context.Set<MenuSetting>() on new { MenuId = menu.Id, LanguageCode } equals new { setting.MenuId, setting.LanguageCode }
                      join subSystem in dataAccess.Context.Set<MenuSetting>() on new { MenuId = menu.ParentId.Value, LanguageCode } equals new { subSystem.MenuId, subSystem.LanguageCode }
                      join mainModule in dataAccess.Context.Set<MenuSetting>() on new { MenuId = subSystem.ParentId.Value, LanguageCode } equals new { mainModule.MenuId, mainModule.LanguageCode }
                      where menu.SubSubSystemTypeId == SubSubSystems.OverTimeRequest.ToMenuIdentifier()
                      select new { MainModule = mainModule, SubSystem = subSystem, SubSubSystem = setting };

            // An empty access-path list means no restriction, and otherwise a menu is kept when
            // any of its three levels is listed.
            if (CandidateFilters.AccessPath_ORG_Ids.Count > 0)
                qry = qry.Where(x => CandidateFilters.AccessPath_ORG_Ids.Contains(x.MainModule.MenuId) || CandidateFilters.AccessPath_ORG_Ids.Contains(x.SubSystem.MenuId) || CandidateFilters.AccessPath_ORG_Ids.Contains(x.SubSubSystem.MenuId));

            var menues = await qry.ToListAsync();
            var menuIDs = menues.Select(x => x.SubSubSystem.MenuId).ToList();

            // The main step and employee joins are inner, so a request with no matching step or
            // employee is left out, while the other lookups are left joins that yield nulls.
            var overTimeRequestQuery =
                from request in dataAccess.Context.Set<OverTimeRequest>()
                join mainStep in dataAccess.Context.Set<MainProcessRequestStep>() on
                 request.CurrentRequestStepId equals mainStep.RequestStepId
                where !search.ShowActiveOnly || mainStep.IsActive == true
                from originator_ in dataAccess.Context.Set<User>().Where(x => x.Id == request.OriginatorUserId).DefaultIfEmpty()
                from employee_ in dataAccess.Context.Set<Employee>().Where(x => x.Id == request.EmployeeId)
                from benefactor in dataAccess.Context.Set<User>().Where(x => x.Id == employee_.UserId).DefaultIfEmpty()
                from mainStepSetting in dataAccess.Context.Set<MainProcessRequestStepSetting>().Where(x => x.MainProcessRequestStepId == mainStep.Id && x.LanguageCode == LanguageCode).DefaultIfEmpty()
                from lou_Request_Violation_ in dataAccess.Context.Set<List_OF_Values>().Where(x => x.Id == request.ViolationTypeId).DefaultIfEmpty()
                let list_of_MainProcessRequestStepSettings = dataAccess.Context.Set<MainProcessRequestStepSetting>().Where(x => x.MainProcessRequestStepId == mainStep.Id).DefaultIfEmpty().AsEnumerable()
                from mainStepLookup in list_of_MainProcessRequestStepSettings.Where(x => x.LanguageCode == LanguageCode).DefaultIfEmpty()
                select new OverTimeRequestGridDto
                {
                    RequestId = request.Id,
                    MenuId = request.MenuId,
                    RequestNo = request.RequestNo,
                    RequestDate = request.RequestDate,
                    Name = displayUserName == 0
                            ? request.EmployeeName
                            : benefactor.Id == -1 ? request.EmployeeName : benefactor.DisplayName,
                    Date = request.Date,
                    ViolationType = lou_Request_Violation_.Description,
                    StepName = mainStepSetting.ActualStepName,
                    CommitteeName = mainStepLookup.CommitteeName,
                    OrginatorName = originator_.DisplayName,
                    Status = mainStep.RequestStatus.GetRequestStatusType(),
                    IsActive = mainStep.IsActive,
                    IsReturnedForRevision = mainStep.IsReturnedForRevision
                };

            // The query is passed by ref, so the screen filter may replace it.
            this.ApplyScreenFilter(ref overTimeRequestQuery);

            // When the candidate filter is on and menuIDs is empty, no request matches.
            if (search.HasCandidateFilter)
                overTimeRequestQuery = overTimeRequestQuery.Where(x => menuIDs.Contains(x.MenuId));

            // Paging is ordered by RequestId.
            var restult = await overTimeRequestQuery.ApplyPagingAsync(search.PagingInfo, x => x.RequestId);
            foreach (var item in restult.Records)
                item.TodoStatus = fnCheckCandidate(item.RequestId);

            return restult;
        }

        public async Task<DALTATO.ExtensionMethods.Paging.PagingResult<OverTimeRequestGridDto>> OverTimeRequestVerificationGridGetPagingAsync(RequestSearchDto search)
        {
            // This sets fields on the caller's own search object, so the caller sees the changed
            // values after the call.
            search.AssociationStatus = RequestAssociationStatusTypes.AssociatedWithInstance.ToByte();

            search.AccessPathType = Models.Common_BasicData.Menus.AccessPathType.Request_ReportResults;
            return await OverTimeRequestGridGetPagingAsync(search);
        }
    }
}
