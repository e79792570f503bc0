using System;
using System.Collections.Generic;


namespace SoltaNor.WinApp
{
    /// <summary>
    /// Defines an interface for a container that stores arbitrary objects and
    /// allows for its retrieval by type.
    /// 
    /// The application is free to determine if all retrievals should be
    /// singletons and automatically created if not stored or throw an
    /// exception if the type has not been previously stored.
    /// </summary>
    public interface IAssetContainer
    {
        /// <summary>
        /// Provides a collection of the registered objects in this asset container.
        /// </summary>
        IDictionary<Type, object> Assets
        { get; }

        /// <summary>
        /// Determines if an instance of type T is registered in the assetcontainer.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        bool HasAsset<T>();

        /// <summary>
        /// Register an instance of type T
        /// </summary>
        void RegisterAsset<T>(T asset);

        /// <summary>
        /// Gets (registers singleton if needed) an instance of type T
        /// </summary>
        T GetAsset<T>();
    }
}
