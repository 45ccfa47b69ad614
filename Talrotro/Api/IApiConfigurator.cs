/*
 * Provides the internal API's read-only configuration: license lookup by customer alias, server
 * host and ports, reconnect and timeout values, field and currency table paths, cache switches,
 * queue sizes and logging options. IConnectionManager.Start receives an instance of it along with
 * its status callback.
 */
using Talrotro.PriroRa.PriroRaProtocol;
using Talrotro.PriroRa.BBCommProtocol;
using System.Diagnostics;

namespace Talrotro.Api
{
	internal interface IApiConfigurator
	{
		ServerApiLicense GetLicense (string customerAlias);

		int LicenseCount { get; }

		ServerApiLicense LocalUserLicense { get; }

		string Host { get; }

		int Port { get; }

		int SecondaryPort { get; }

		int SlidingWindowThreshold { get; }

		int ReconnectInterval { get; }

		int ConnectTimeout { get; }

		string FieldsTablePath { get; }

		string FieldsTableExtendedDescriptionsPath { get; }

		string FieldsTableOverridesPath { get; }

		string CurrencyTablePath { get; }

		bool DisableStaticCache { get; }

		bool DisableTickOptimization { get; }

		bool IsServerApi { get; }

		int RequestProcessorQueueSize { get; }

		int ReplyProcessorQueueSize { get; }

		int ApplicationIdTimeout { get; }

		int TickCacheDepth { get; }

		bool DelayLoadFieldTable { get; }

		/// <summary>
		/// Reports whether logging was set in the configuration; the LogPath, LogMaxSize and
		/// LogLevel members below hold those log settings.
		/// </summary>
		bool IsLogSpecifiedInConfig { get; }
		string LogPath { get; }
		int LogMaxSize { get; }
		TraceLevel LogLevel { get; }
	}
}
