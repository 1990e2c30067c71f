// Stands in for the PJSIP enums of the pjsua2 C# binding (pjsua2xamarin.pjsua2): real member names and values.
namespace pjsua2xamarin.pjsua2
{
    public enum pjsip_inv_state
    {
        PJSIP_INV_STATE_NULL = 0,
        PJSIP_INV_STATE_CALLING = 1,
        PJSIP_INV_STATE_INCOMING = 2,
        PJSIP_INV_STATE_EARLY = 3,
        PJSIP_INV_STATE_CONNECTING = 4,
        PJSIP_INV_STATE_CONFIRMED = 5,
        PJSIP_INV_STATE_DISCONNECTED = 6,
    }

    /// <summary>
    /// PJSIP's enum in the binding names more status codes than this stub does. Codes such as 415
    /// Unsupported Media Type or 502 Bad Gateway have no member here and stay plain numbers.
    /// </summary>
    public enum pjsip_status_code
    {
        PJSIP_SC_NULL = 0,
        PJSIP_SC_TRYING = 100,
        PJSIP_SC_RINGING = 180,
        PJSIP_SC_CALL_BEING_FORWARDED = 181,
        PJSIP_SC_QUEUED = 182,
        PJSIP_SC_PROGRESS = 183,
        PJSIP_SC_OK = 200,
        PJSIP_SC_ACCEPTED = 202,
        PJSIP_SC_MULTIPLE_CHOICES = 300,
        PJSIP_SC_MOVED_PERMANENTLY = 301,
        PJSIP_SC_MOVED_TEMPORARILY = 302,
        PJSIP_SC_BAD_REQUEST = 400,
        PJSIP_SC_UNAUTHORIZED = 401,
        PJSIP_SC_FORBIDDEN = 403,
        PJSIP_SC_NOT_FOUND = 404,
        PJSIP_SC_METHOD_NOT_ALLOWED = 405,
        PJSIP_SC_NOT_ACCEPTABLE = 406,
        PJSIP_SC_PROXY_AUTHENTICATION_REQUIRED = 407,
        PJSIP_SC_REQUEST_TIMEOUT = 408,
        PJSIP_SC_GONE = 410,
        PJSIP_SC_TEMPORARILY_UNAVAILABLE = 480,
        PJSIP_SC_CALL_TSX_DOES_NOT_EXIST = 481,
        PJSIP_SC_BUSY_HERE = 486,
        PJSIP_SC_REQUEST_TERMINATED = 487,
        PJSIP_SC_NOT_ACCEPTABLE_HERE = 488,
        PJSIP_SC_INTERNAL_SERVER_ERROR = 500,
        PJSIP_SC_NOT_IMPLEMENTED = 501,
        PJSIP_SC_SERVICE_UNAVAILABLE = 503,
        PJSIP_SC_SERVER_TIMEOUT = 504,
        PJSIP_SC_BUSY_EVERYWHERE = 600,
        PJSIP_SC_DECLINE = 603,
        PJSIP_SC_DOES_NOT_EXIST_ANYWHERE = 604,
    }

    public enum pjsua_call_media_status
    {
        PJSUA_CALL_MEDIA_NONE = 0,
        PJSUA_CALL_MEDIA_ACTIVE = 1,
        PJSUA_CALL_MEDIA_LOCAL_HOLD = 2,
        PJSUA_CALL_MEDIA_REMOTE_HOLD = 3,
        PJSUA_CALL_MEDIA_ERROR = 4,
    }

    /// <summary>
    /// PJSIP's enum also has PJMEDIA_TYPE_APPLICATION and PJMEDIA_TYPE_UNKNOWN, which this stub
    /// leaves out.
    /// </summary>
    public enum pjmedia_type
    {
        PJMEDIA_TYPE_NONE = 0,
        PJMEDIA_TYPE_AUDIO = 1,
        PJMEDIA_TYPE_VIDEO = 2,
    }

    public enum pjsip_transport_type_e
    {
        PJSIP_TRANSPORT_UNSPECIFIED = 0,
        PJSIP_TRANSPORT_UDP = 1,
        PJSIP_TRANSPORT_TCP = 2,
        PJSIP_TRANSPORT_TLS = 3,
    }

    public enum pjmedia_srtp_use
    {
        PJMEDIA_SRTP_DISABLED = 0,
        PJMEDIA_SRTP_OPTIONAL = 1,
        PJMEDIA_SRTP_MANDATORY = 2,
    }

    public enum pjmedia_echo_flag
    {
        PJMEDIA_ECHO_DEFAULT = 0,
        PJMEDIA_ECHO_SPEEX = 1,
        PJMEDIA_ECHO_SIMPLE = 2,
        PJMEDIA_ECHO_WEBRTC = 3,
    }

    public enum pjsua_buddy_status
    {
        PJSUA_BUDDY_STATUS_UNKNOWN = 0,
        PJSUA_BUDDY_STATUS_ONLINE = 1,
        PJSUA_BUDDY_STATUS_OFFLINE = 2,
    }
}
