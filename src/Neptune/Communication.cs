/*
 * Wraps the DAL communication manager to enable, disable and query a communication channel,
 * turning failures into EAException with an error code string. The manager is read once from the
 * IDAL given to the constructor. A single cached channel is shared by the one-argument
 * EnableChannel, DisableChannel and GetNetworkStatus. The overload with a timeout works only
 * through the manager and never touches that cache.
 */
using Com.Pax.Dal;
using Com.Pax.Dal.Entity;
using Com.Pax.Dal.Exceptions;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;

namespace MelveDex.Plugin.SytaRen.PAX.Droid.Neptune
{
    internal class Communication
    {
        private IDalCommManager commManager;
        /// <summary>
        /// Cached channel, set by EnableChannel(type) or by GetNetworkStatus, and cleared only by
        /// DisableChannel when the channel was enabled.
        /// </summary>
        private IChannel channel;

        public Communication( IDAL dal )
        {
            commManager = dal.CommManager;
        }

        /// <summary>
        /// Enables the channel exclusively and then tries multipath; a false multipath result is
        /// only not logged. Any exception from either call is rethrown as CHANNEL_NOT_OPENED.
        /// </summary>
        public void EnableChannel( EChannelType channelType, int timeout)
        {
            PluginLogger.Log( LoggingLevel.INFO, "Comm.EnableChannel" );
            try
            {
                commManager.EnableChannelExclusive( channelType, timeout );
                if ( commManager.EnableMultiPath() )
                {
                    PluginLogger.Log( LoggingLevel.DEBUG, "Multi path enabled" );
                }
            }
            catch (Exception e)
            {
                PluginLogger.Log( LoggingLevel.ERROR, e.Message );
                throw new EAException( EAException.EAErrorCode.CHANNEL_NOT_OPENED.ToString(), e);
            }
        }
        /// <summary>
        /// Looks up the channel on every call and replaces the cached one, enabling it if needed. A
        /// null lookup returns silently, and every failure maps to NETWORK_CONNECTION.
        /// </summary>
        public void EnableChannel( EChannelType channelType)
        {
            try
            {
                channel = commManager.GetChannel( channelType );
                if (null != channel)
                {
                    if (channel.IsEnabled)
                    {
                        PluginLogger.Log( LoggingLevel.INFO, "Comm Channel enabled" );
                    }
                    else
                    {
                        PluginLogger.Log( LoggingLevel.INFO, "Comm Channel not enabled" );
                        channel.Enable();
                    }
                    
                }
            }
            catch (ChannelException e)
            {
                PluginLogger.Log( LoggingLevel.ERROR, "Comm Channel exception: " + e.Message );
                throw new EAException(EAException.EAErrorCode.NETWORK_CONNECTION.ToString(), e);
            }
            catch (Exception ex) 
                {
                PluginLogger.Log( LoggingLevel.ERROR, "Exception: " + ex.Message );
                throw new EAException(EAException.EAErrorCode.NETWORK_CONNECTION.ToString(), ex);
            }
        }
        public void DisableChannel( EChannelType channelType)
        {
            try
            {
                // Disables the cached channel and drops the reference; channelType is unused.
                if (null != channel && channel.IsEnabled)
                {
                    channel.Disable();
                    channel = null;
                    PluginLogger.Log( LoggingLevel.INFO, "Comm Channel disabled" );
                }
            }
            catch (ChannelException e)
            {
                // Only ChannelException is wrapped here; other exceptions propagate as they are.
                // If Disable throws, the cached channel stays set.
                PluginLogger.Log( LoggingLevel.WARNING, "Comm Channel exception: " + e.Message );
                throw new EAException(EAException.EAErrorCode.CHANNEL_NOT_OPENED.ToString(),e);
            }
        }
        /// <summary>
        /// Looks up a channel only when none is cached, so after an earlier lookup, channelType is
        /// ignored and the cached channel is reported. ERROR means the lookup returned null.
        /// Exceptions from GetChannel are not caught.
        /// </summary>
        public NetworkStatus GetNetworkStatus(EChannelType channelType)
        {
            if (null == channel)
            {
                channel = commManager.GetChannel(channelType);
            }
            if (null != channel)
            {
                if (channel.IsEnabled)
                {
                    PluginLogger.Log( LoggingLevel.DEBUG, "Communication channel open" );
                    return NetworkStatus.OPEN;
                }
               else
                {
                    PluginLogger.Log( LoggingLevel.DEBUG, "Communication channel closed" );
                    return NetworkStatus.CLOSED;
                }
            }
            else
            {
                PluginLogger.Log( LoggingLevel.DEBUG, "Communication channel error" );
                return NetworkStatus.ERROR;
            }
        }
        public enum NetworkStatus
        {
            OPEN, CLOSED, ERROR
        }

    }
}
