/*
 * Describes a request to a module, version and function that takes named parameters. It can be
 * sent with a callback or awaited as a task, with or without a typed result.
 */
using System;
using System.Threading.Tasks;


namespace Renriro.RequestService
{
    interface IClientRequest
    {
        string FunctionName { get; }
        string ModuleName { get; }
        string VersionName { get; }
        string ServiceUrl { get; }

        void AddParameter(string name, object value);
        bool HasParameter(string name);
        object GetParameter(string name);

        void Send(Action<Response> onResponse);
        void Send<T>(Action<Response<T>> onResponse);
        Task<Response> SendAsync();
        Task<Response<T>> SendAsync<T>();
    }
}
