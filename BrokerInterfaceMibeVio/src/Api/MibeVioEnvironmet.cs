/*
 * Defines a two-value enumeration naming the Sandbox and Production environments.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using BrokerInterfaceMibeVio.Api.Models;
using Newtonsoft.Json;

namespace BrokerInterfaceMibeVio.Api
{
	public enum MibeVioEnvironmet
	{
		Sandbox,
		Production
	}

}
