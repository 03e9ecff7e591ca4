namespace Intel.RemoteWake.WakeClientLib { class RemoteWakeAgentAPI {} }
