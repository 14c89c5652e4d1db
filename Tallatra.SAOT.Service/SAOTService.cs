/*
 * WCF service implementation that exposes the public static methods of the type argument T by
 * name. It forwards workflow calls to ProcessManager, using either the default instance or one
 * looked up by assembly name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Tallatra.SAOT.Object;
using Tallatra.SAOT.Process;

namespace Tallatra.SAOT.Service
{
	public class SAOTService<T> : ISAOTService, IWorkflow, IEntityIO, IStandardService
	{
		#region Sevice Methodes

		public object Inovke(string methodname, params object[] args)
		{
			try
			{
				// This binds to a public static method of T whose name matches case-insensitively
				// and whose parameters fit the argument types. Any failure, including no match, is
				// returned as the exception's message string instead of being thrown, so callers
				// receive a string where they would expect the method's result.
				return typeof(T).InvokeMember(methodname, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase, null, null, args);
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}
		#endregion

		#region Workflow Methodes

		public Guid CreateWorkflow(string workflow, Dictionary<string, object> paramters)
		{
			return ProcessManager.DefaulProcessManager.CreateWorkflow(workflow, paramters);
		}

		public Guid CreateWorkflowByAssembly(string assemblyname, string workflow, Dictionary<string, object> paramters)
		{
			return ProcessManager.GetProcessManager(assemblyname).CreateWorkflow(workflow, paramters);
		}

		public string GetStateName(Guid guid)
		{
			return ProcessManager.DefaulProcessManager.GetStateName(guid);
		}

		public WorkflowEventInformation[] GetAvailableEvents(Guid guid)
		{
			return ProcessManager.DefaulProcessManager.GetAvailableEvents(guid);
		}

		public void RaiseEvent(WorkflowEventInformation wfevent, Guid instanceid, object bindobject)
		{
			// The instance id and bound object are wrapped in a WorkflowParameter, the form
			// ProcessManager.RaiseEvent takes.
			WorkflowParameter parameter = new WorkflowParameter(instanceid);
			parameter.BindObject = bindobject;
			ProcessManager.DefaulProcessManager.RaiseEvent(wfevent, parameter);
		}

		public string GetStateNameByAssembly(string assemblyname, Guid guid)
		{
			return ProcessManager.GetProcessManager(assemblyname).GetStateName(guid);
		}

		public WorkflowEventInformation[] GetAvailableEventsByAssembly(string assemblyname, Guid guid)
		{
			return ProcessManager.GetProcessManager(assemblyname).GetAvailableEvents(guid);
		}

		public void RaiseEventByAssembly(string assemblyname, WorkflowEventInformation wfevent, Guid instanceid, object bindobject)
		{
			WorkflowParameter parameter = new WorkflowParameter(instanceid);
			parameter.BindObject = bindobject;
			ProcessManager.GetProcessManager(assemblyname).RaiseEvent(wfevent, parameter);
		}
		#endregion
	}
}
