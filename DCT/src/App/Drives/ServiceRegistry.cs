/*
 * Keeps an observable list of service entries and looks one up by its kind. Callers get the first
 * match, or an exception when no entry has that kind.
 */
using System;

namespace App.Drives
{
    class ServiceRegistry
    {
        System.Collections.ObjectModel.ObservableCollection<DCT.ServiceInfo> m_services = new System.Collections.ObjectModel.ObservableCollection<DCT.ServiceInfo>();
        public System.Collections.ObjectModel.ObservableCollection<DCT.ServiceInfo> Services
        {
            get { return m_services; }
        }


        /// <summary>
        /// Scans the list in insertion order and returns the first entry whose ServiceInfoEnum
        /// equals the requested kind. Duplicate kinds are allowed, but later ones are never found.
        /// </summary>
        public DCT.ServiceInfo FindService(ServiceKind serviceKind)
        {

            foreach (DCT.ServiceInfo ServiceInfo in m_services)
                if (ServiceInfo.ServiceInfoEnum == serviceKind)
                    return ServiceInfo;

            // An unregistered kind throws instead of returning null, so callers don't need a null
            // check.
            throw new Exception("Service " + serviceKind.ToString() + " not registered");
        }
    }

}
