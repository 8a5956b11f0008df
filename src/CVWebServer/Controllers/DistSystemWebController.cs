using CVCoreCommonFunctions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace GALLANIX.WebServer.Controllers
{
    /// <summary>
    /// Reads go through DistSystemWebHandler with only the user id, while saves, deletes, backups
    /// and restores go through DistSystemWebLib, which also takes the service provider and locale.
    /// </summary>
    public class DistSystemWebController : CVControllerBase
    {

        int nLoggedInUserId;
        string sLoggedInUsername;
        int nCurrentLocaleId;
        IServiceProvider provider;
        public DistSystemWebController(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            provider = serviceProvider;
            // ASP.NET Core builds a controller per request, so these values belong to the session
            // making the current call, and every action acts for that user.
            WebSessionInfo.GetLoggedInUserInfo(out _, out nLoggedInUserId, out sLoggedInUsername);
            nCurrentLocaleId = (int)WebSessionInfo.LocaleId;
        }

        #region Distributed System Functions...            

        /// <summary>
        /// Get Client Groups
        /// </summary>
        [HttpGet("DistributedSystem/ClientGroups")]
        public IActionResult GetDistributedSystemClientGroupInfoList()
        {
            // Whatever the handler returns is sent with status 200, so a failure can only surface
            // inside that result or as an exception.
            return Ok(new Handlers.DistSystemWebHandler().GetDistributedSystemClientGroupInfoList(nLoggedInUserId));
        }

        /// <summary>
        /// Get Details of a Client Group and List Of Server
        /// </summary>
        /// <param name="clientGroupId"></param>
        [HttpGet("DistributedSystem/ClientGroups/{clientGroupId}")]
        public IActionResult GetDistributedSystemClientGroupInfo(int clientGroupId)
        {
            return Ok(new Handlers.DistSystemWebHandler().GetDistributedSystemClientGroupInfo(nLoggedInUserId, clientGroupId));
        }

        /// <summary>
        /// Save Client Group Info
        /// </summary>
        /// <param name="request"></param>
        [HttpPost("DistributedSystem/ClientGroups")]
        public IActionResult SetDistributedSystemClientGroupInfo([FromBody] AppMsg.SetDistributedSystemClientGroupInfoReq request)
        {
            return Ok(new DistSystemWebLib(provider).SetDistSystemClientGroupInfoWrapper(request, nLoggedInUserId, nCurrentLocaleId));
        }

        /// <summary>
        /// Delete Client Group
        /// </summary>
        /// <param name="clientGroupId"></param>
        [HttpDelete("DistributedSystem/ClientGroups/{clientGroupId}")]
        public IActionResult DeleteDistributedSystemClientGroup(int clientGroupId)
        {
            return Ok(new DistSystemWebLib(provider).DeleteDistributedSystemClientGroup(clientGroupId, nLoggedInUserId, nCurrentLocaleId));
        }

        /// <summary>
        /// Backup Client Group
        /// </summary>
        /// <param name="clientGroupId"></param>
        [HttpPost("DistributedSystem/ClientGroups/{clientGroupId}/Action/Backup")]
        public IActionResult BackupDistributedSystemClientGroup(int clientGroupId)
        {
            return Ok(new DistSystemWebLib(provider).BackupDistributedSystemClientGroup(clientGroupId, nLoggedInUserId, nCurrentLocaleId));
        }

        /// <summary>
        /// Restore Client Group
        /// </summary>
        /// <param name="clientGroupId"></param>
        [HttpPost("DistributedSystem/ClientGroups/{clientGroupId}/Action/Restore")]
        public IActionResult RestoreDistributedSystemClientGroup(int clientGroupId)
        {
            return Ok(new DistSystemWebLib(provider).RestoreDistributedSystemClientGroup(clientGroupId, nLoggedInUserId, nCurrentLocaleId));
        }

        /// <summary>
        /// Get Access Nodes
        /// </summary>
        /// <param name="appTypeId"></param>
        [HttpGet("DistributedSystem/AccessNodes")]
        public IActionResult GetDistributedSystemAccessNodes(int appTypeId)
        {
            // appTypeId is not part of the route, so it binds from the query string and becomes 0
            // when the caller leaves it out.
            return Ok(new Handlers.DistSystemWebHandler().GetDistributedSystemAccessNodes(nLoggedInUserId, appTypeId));
        }

        #endregion

    }
}
