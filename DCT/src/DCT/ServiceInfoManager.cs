/*
 * Keeps ServiceInfo rows in one observable collection and finds a row by its ServiceKind; it
 * starts empty, so lookups throw until rows are added.
 */
using System;
using System.Collections.ObjectModel;
using ServiceInfos = App.Drives.ServiceKind;

namespace DCT
{
    class ServiceInfoManager
    {
        ObservableCollection<ServiceInfo> m_serviceInfos = new ObservableCollection<ServiceInfo>();
        public ServiceInfoManager()
        {
        }
        /// <summary>
        /// Returns the first match, so a later duplicate kind is never reached; a missing kind
        /// throws a plain Exception.
        /// </summary>
        public ServiceInfo GetServiceInfo(ServiceInfos serviceInfo)
        {
            foreach (ServiceInfo serviceInfoItem in m_serviceInfos)
            {
                if (serviceInfoItem.ServiceInfoEnum == serviceInfo)
                {
                    return serviceInfoItem;
                }
            }
            throw new Exception("Service info " + serviceInfo.ToString() + " not found.");
        }
        public ObservableCollection<ServiceInfo> ServiceInfos { get { return m_serviceInfos; } }
    }
}
