/*
 * Event data for a network status change: availability is fixed at construction and read through
 * IsAvailable.
 */
using System;
using System.Net.NetworkInformation;

namespace iTuner
{
    public class NetworkStatusChangedArgs : EventArgs
    {
        private bool isAvailable = false;
        
        public  NetworkStatusChangedArgs(bool isAvailable)
        {
            this.isAvailable = isAvailable;
        }

        public bool IsAvailable { 
            get {
                return this.isAvailable;
            }
        } 
    }
}
