/*
 * Wraps a generated RLUS runtime proxy so that each service call survives a broken channel. Every
 * public method first calls CheckProxy and then forwards to the proxy operation of the same name.
 * If that throws a CommunicationException other than a FaultException, the proxy is rebuilt and
 * the call is tried once more. The binding and address are kept so that every rebuilt proxy
 * targets the same endpoint.
 */
using System;
using System.ServiceModel;
using RLUS.ServiceContracts;
using RLUS.Proxy;
using RLUS.DataTypes.Query;
using RLUS.DataTypes.Metadata;
using System.ServiceModel.Channels;
using RLUS.DataTypes.Response;

namespace MinoTia.aFine.Utils
{
	public class RlusRuntimeProxyWrapper
	{
		/// <summary>
		/// The current proxy is replaced rather than repaired, so an instance taken from the Proxy
		/// property earlier may no longer be the one in use.
		/// </summary>
		private RLUSRuntimeProxy _proxy;

		private Binding binding;

		private EndpointAddress address;

		public RlusRuntimeProxyWrapper()
		{
			InitializeProxy(null);
		}

		public RlusRuntimeProxyWrapper(Binding binding, EndpointAddress address)
		{
			this.address = address;
			this.binding = binding;
			InitializeProxy(null);
		}

		public RLUSRuntimeProxy Proxy
		{
			get
			{
				return _proxy;
			}
		}

		/// <summary>
		/// Aborts the old proxy before creating the next one, because Close on a faulted WCF
		/// channel would itself throw. The explicit endpoint is used only when both binding and
		/// address are set; otherwise the parameterless proxy constructor chooses it.
		/// </summary>
		private void InitializeProxy(CommunicationException ex)
		{
			if (_proxy != null)
			{
				_proxy.Abort();
			}
			if (binding != null && address != null)
			{
				this._proxy = new RLUSRuntimeProxy(binding, address);
			}
			else
			{
				this._proxy = new RLUSRuntimeProxy();
			}
		}

		/// <summary>
		/// A channel that faulted on an earlier call cannot be reused, so it is rebuilt here before
		/// the next request rather than failing it.
		/// </summary>
		private void CheckProxy()
		{
			if (_proxy.State == CommunicationState.Faulted)
			{
				InitializeProxy(null);
			}
		}

		public String CreateResource(Resource resource)
		{
			try
			{
				CheckProxy();
				return _proxy.CreateResource(resource);
			}
			catch (CommunicationException ex)
			{
				// FaultException is a reply from the service itself and also derives from
				// CommunicationException. It is rethrown as is, because a retry would only repeat
				// the service-side error; only transport failures reach the rebuild below.
				if (ex is System.ServiceModel.FaultException)
					throw;
				InitializeProxy(ex);
				// This is the single retry: an exception here is not caught and goes to the
				// caller. Every other method repeats this pattern.
				return _proxy.CreateResource(resource);
			}
		}

		public String DeleteResource(string resourceId)
		{
			try
			{
				CheckProxy();
				return _proxy.DeleteResource(resourceId);
			}
			catch (CommunicationException ex)
			{
				if (ex is System.ServiceModel.FaultException)
					throw;
				InitializeProxy(ex);
				return _proxy.DeleteResource(resourceId);
			}
		}

		public RegistryEntryList GetResourceVersions(string resourceId)
		{
			try
			{
				CheckProxy();
				return _proxy.GetResourceVersions(resourceId);
			}
			catch (CommunicationException ex)
			{
				if (ex is System.ServiceModel.FaultException)
					throw;
				InitializeProxy(ex);
				return _proxy.GetResourceVersions(resourceId);
			}
		}

		public RegistryEntry GetLatestVersion(string resourceId, string targetResourceDefinition)
		{
			try
			{
				CheckProxy();
				return _proxy.GetLatestVersion(resourceId, targetResourceDefinition);
			}
			catch (CommunicationException ex)
			{
				if (ex is System.ServiceModel.FaultException)
					throw;
				InitializeProxy(ex);
				return _proxy.GetLatestVersion(resourceId, targetResourceDefinition);
			}
		}

		public RegistryEntryList LocateResourceByParam(LocateResource query)
		{
			try
			{
				CheckProxy();
				return _proxy.LocateResourceByParam(query);
			}
			catch (CommunicationException ex)
			{
				if (ex is System.ServiceModel.FaultException)
					throw;
				InitializeProxy(ex);
				return _proxy.LocateResourceByParam(query);
			}
		}

		public byte[] RetrieveResource(string resourceId)
		{
			try
			{
				CheckProxy();
				return _proxy.RetrieveResource(resourceId);
			}
			catch (CommunicationException ex)
			{
				if (ex is System.ServiceModel.FaultException)
					throw;
				InitializeProxy(ex);
				return _proxy.RetrieveResource(resourceId);
			}
		}

		public string RetrieveResourceByParam(string resourceSemantic, string querySemantic, string query)
		{
			try
			{
				CheckProxy();
				return _proxy.RetrieveResourceByParam(resourceSemantic, querySemantic, query);
			}
			catch (CommunicationException ex)
			{
				if (ex is System.ServiceModel.FaultException)
					throw;
				InitializeProxy(ex);
				return _proxy.RetrieveResourceByParam(resourceSemantic, querySemantic, query);
			}
		}

		public string UpdateResource(Resource resource)
		{
			try
			{
				CheckProxy();
				return _proxy.UpdateResource(resource);
			}
			catch (CommunicationException ex)
			{
				if (ex is System.ServiceModel.FaultException)
					throw;
				InitializeProxy(ex);
				return _proxy.UpdateResource(resource);
			}
		}
	}
}
