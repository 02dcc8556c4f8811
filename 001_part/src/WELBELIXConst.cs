/*
 * Holds social connection states and a shared polling period of 120 * 1000, which is 120000.
 */
using UnityEngine;

public class WELBELIXConst {
    public enum SocialConnectionState
    {
        IDLE,
        CONNECTING,
        COMPLETE,
        FAIL,
        CANCEL
    }
    public static uint NGS_POLL_FOR_MESSAGES_PERIOD = 120 * 1000;
}
