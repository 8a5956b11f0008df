/*
 * Abstract controller base whose constructor ignores the service provider it gets.
 */
using System;
using Microsoft.AspNetCore.Mvc;

namespace GALLANIX.WebServer.Controllers
{
    public abstract class CVControllerBase : ControllerBase
    {
        public CVControllerBase(IServiceProvider serviceProvider)
        {
        }
    }
}
