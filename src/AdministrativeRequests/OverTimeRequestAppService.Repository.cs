/*
 * Returns paged grid rows of overtime requests by passing the caller's filters and paging settings
 * to the overtime repository on the shared unit of work, without changing the result.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using BLL.Workflow._IAppServices.AdministrativeRequests;
using DAL.Workflow._IRepositories;
using DAL.Workflow._IRepositories.AdministrativeRequests;
using Models.Workflow.AdministrativeRequests.Dto;
using Models.Workflow;
using Models.Workflow.AdministrativeRequests;
using BLL.Workflow._IAppServices;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.File;
using System.Web;
using Microsoft.AspNetCore.Http;
using DAL.Workflow._IUnitOfWork;
using Models.Shared;

namespace BLL.Workflow.AppServices.AdministrativeRequests
{
    /// <summary>
    /// طلبات العمل الاضافي
    /// </summary>

    public partial class OverTimeRequestAppService : WFCommonRequestFunctions, IOverTimeRequestAppService, ILogData, ISendMailData
    {
        /// <summary>
        /// Holds no state of its own: the unit of work, user id and language code all go to the
        /// base class.
        /// </summary>
        public OverTimeRequestAppService(IUnitOfWork unitOfWork, int userId, string languageCode) : base(unitOfWork, userId, languageCode) { }

        /// <summary>
        /// Request type, status and creator id are handed on unchanged, so any filtering rules live
        /// in the repository.
        /// </summary>
        public async Task<DALTATO.ExtensionMethods.Paging.PagingResult<Models.Workflow.AdministrativeRequests.Dto.OverTimeRequestGridDto>> GetGridOverTimeRequestPaging(int RequestTypeID, string ReqStatus, int CreatorUserID, PagingModel PagingModel)
        {
            // The awaited repository page is returned as is.
            return await UnitOfWork.OverTimeRequestRepository.GetGridOverTimeRequestPaging(RequestTypeID, ReqStatus, CreatorUserID, PagingModel);
        }

    }
}
