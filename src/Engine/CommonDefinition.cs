/*
 * Gathers the engine's shared definitions in one static class: two enumerations for tree node
 * kinds and editable parameter kinds, GUI labels and dialog texts, error message prefixes, and the
 * literal keys, section headers, defaults and file extensions that make up the text form of a
 * policy. No logic runs here. Other classes read these fields, as IKESection does when it stores
 * IKE values under these keys and later writes each key followed by its value. The fields are
 * static but neither const nor readonly, so an assignment at run time changes what every later
 * reader sees.
 */
using System;
using System.Collections.Generic;

namespace Engine
{
    /// <summary>
    /// Holds no instance state: every field is static and both enums are nested types, so callers
    /// reach members through the class name, for example CommonDefinition.IKE_ADDR or
    /// CommonDefinition.NodeType.Root.
    /// </summary>
    class CommonDefinition
    {
        // Enumeration to store type of nodes in treeview on policy tool
        public enum NodeType
        {
            /// <summary>
            /// With no explicit values the members are numbered in declared order, from Root at 0
            /// through IKEIMCA at 6, so inserting a name here renumbers every later member.
            /// </summary>
            Root, IKE, IKEProposal, IKEPSK, IKECA, IKEUserCert, IKEIMCA,
            /// <summary>
            /// IPsecSA and IPsecSelector take 7 and 8, so kinds appended after them leave all
            /// earlier numbers unchanged.
            /// </summary>
            IPsecSA, IPsecSelector
        }

        // List of parameters to be stored in the policy
        internal enum ParameterType
        {
            /// <summary>
            /// Kinds of parameter that the policy editing calls read, change, remove and list.
            /// </summary>
            ADD_IPSEC_SA, POLICY_INFO, POLICY_NAME, IKE, IKE_PROPOSAL,
            /// <summary>
            /// Ordinals run in declared order from ADD_IPSEC_SA at 0, so on this line IKE_PRF is 5
            /// and IKE_HASH_ALG is 9. Several members share a spelling with string fields of this
            /// class, such as IKE_MODE, IKE_PRF and IKE_HASH_ALG. Inside the class a bare name
            /// means the string field, so the enum member must be written as
            /// ParameterType.IKE_MODE.
            /// </summary>
            IKE_PRF, IKE_MODE, IKE_AUTH_ALG, IKE_AUTH_METH, IKE_HASH_ALG,
            /// <summary>
            /// IKE_ENC_ALG is 10 and IKE_CHOISES is 13; IKE_ENC_ALG and IKE_PRESHARED_FORMAT also
            /// exist as string fields holding the ENC_ALG: and FORMAT: keys, so the enum forms need
            /// the ParameterType qualifier.
            /// </summary>
            IKE_ENC_ALG, IKE_DH_GROUP, IKE_PRESHARED_FORMAT, IKE_CHOISES,
            /// <summary>
            /// IKE_ID_TYPES through IKE_EAP_PROTOCOLS take 14 to 17.
            /// </summary>
            IKE_ID_TYPES, IKE_REM_ID_TYPES, IKE_CERT_STORES, IKE_EAP_PROTOCOLS,
            /// <summary>
            /// GW_ADDR through INFO take 18 to 23. ParameterType.POLICY_INFO, which is 1, is
            /// separate from the string field POLICY_INFO, whose text is the [INFO] section header.
            /// </summary>
            GW_ADDR, IPSEC_SA, IPSEC_SA_NAMES, IPSEC_SEL, IPSEC_SEL_TYPES, INFO,
            /// <summary>
            /// CA_CERT is 24 and IPSEC_AUTH_ALG is 28. USER_CERT, PRIVATE_KEY_LENGTH and
            /// IPSEC_AUTH_ALG also name string fields below, holding the OWN_CERTS: key, an
            /// indented length key and the auth_alg key.
            /// </summary>
            CA_CERT, USER_CERT, IM_CA_CERT, PRIVATE_KEY_LENGTH, IPSEC_AUTH_ALG, 
            /// <summary>
            /// IPSEC_ENC_ALG, PKCS, VPC and HTTP_PROXY take 29 to 32, so the enum has 33 members.
            /// The trailing comma after HTTP_PROXY is legal and adds no member.
            /// </summary>
            IPSEC_ENC_ALG, PKCS, VPC, HTTP_PROXY,
        }

        // Definition for Engine GUI item names.
        internal static String
            GUI_IKEV1_MAIN = "IKEv1 main",
            GUI_IKEV1_AGGR = "IKEv1 aggressive",
            GUI_IKEV2_MAIN = "IKEv2",
            GUI_IKE_IPV4 = "1 - IPv4",
            GUI_IKE_FQDN = "2 - FQDN",
            GUI_IKE_RFC822 = "3 - RFC822_NAME",
            GUI_IKE_IPV6 = "5 - IPv6",
            GUI_IKE_CERT_OWNER = "9 - Certificate owner / X.500 DN",
            GUI_IKE_NOKIA_CRACK = "129 - Nokia IP VPN CRACK",
            GUI_IKE_VENDOR_SPE = "11 - Vendor specific information",
            GUI_IPSEC_DES = "DES",
            GUI_IPSEC_3DES = "3DES",
            GUI_IPSEC_AES128 = "AES128",
            GUI_IPSEC_AES192 = "AES192",
            GUI_IPSEC_AES256 = "AES256",
            GUI_IPSEC_NULL = "NULL encryption",
            GUI_IPSEC_MD5 = "MD5",
            GUI_IPSEC_SHA1 = "SHA1",
            GUI_EAP_SIM = "EAP_SIM",
            GUI_EAP_AKA = "EAP_AKA",
            GUI_CLOSE_WITHOUT_SAVING = "Are you sure you want to exit?",
            GUI_CLOSE_PROGRAM = "Exit",
            GUI_CLEAR_ALL_DIALOG = "Are you sure you want to clear all data " +
                "and start again?",
            GUI_CLEAR_ALL = "Clear all",
            GUI_LOAD_TEMPLATE_DIALOG = "Are you sure you want to load policy " +
                "and lose previously edited data?",
            GUI_LOAD_TEMPLATE = "Load",
            GUI_FATAL_ERROR = "Oops! Internal error occured. Tool needs to be " +
                "restarted. Details: ",
            GUI_ADVANCED_STORE_FAILED = "Failed to store advanced data. Reason:",
            GUI_CA_CREATED = "Default CA certificate was created.",
            GUI_CA_CREATED_2 = "If CA certificate is not inside PKCS#12 file " +
                "modify CA certificate information.";

        // Definition for engine messages.      
        internal static String
            FIELD_MISSING = " field is missing.",
            FIELD_INVALID = " field is invalid.";

        // Definition for common node names        
        internal static String
            IPSEC_SELECTORS = "IPsec selectors";

        // Definitions for Common definition class.
        internal static String
            IPSEC_PARAM_ERROR = "Invalid IPsec parameter. Details: ",
            IKE_PARAM_ERROR = "Invalid IKE parameter. Details: ",
            IKEPRO_PARAM_ERROR = "Invalid IKE proposal parameter. Details: ",
            CA_CREATE_ERROR = "Unable to rename CA certificate.",
            ICA_CREATE_ERROR = "Unable to rename intermediate CA certificate.",
            PRIVATE_KEY_CREATE_ERROR = "Unable to rename private key.",
            USER_CERT_CREATE_ERROR = "Unable to rename user certificate.",
            PEM2DER_CONVERT_ERROR = "Unable to convert certificate to DER format.",
            FILE_OPEN_ERROR = "Unable to read certificate file.";

        // Definiations for policy file sections
        internal static String
            POLICY_SEC_FILE_VER = "SECURITY_FILE_VERSION: ",
            POLICY_SEC_FILE_VER_DEFAULT = "1",
            POLICY_INFO = "[INFO]",
            IPSEC_HEADER = "[POLICY]",
            IPSEC_SA_HEADER = "sa ",
            IPSEC_SA_NAME = "IPSEC_SA_NAME",
            IPSEC_NAME_POST = " = {",
            IPSEC_SA_TYPE = "",
            IPSEC_ESP = "esp",
            IPSEC_ENC_ALG = "encrypt_alg ",
            IPSEC_DES = "2",
            IPSEC_3DES = "3",
            IPSEC_AES = "12",
            IPSEC_NULL = "11",
            IPSEC_AES128 = "128",
            IPSEC_AES192 = "192",
            IPSEC_AES256 = "256",                   
            IPSEC_AUTH_ALG = "auth_alg ",
            IPSEC_MD5 = "2",
            IPSEC_SHA1 = "3",
            IPSEC_SRC_SPEC = "src_specific",                   
            IPSEC_HARD_LT_BY = "hard_lifetime_bytes ",
            IPSEC_DEFAULT_LT_BYTES = "0",
            IPSEC_HARD_LT_ADD = "hard_lifetime_addtime ",
            IPSEC_DEFAULT_H_TIME = "3600",
            IPSEC_HARD_LT_USE = "hard_lifetime_usetime ",
            IPSEC_SOFT_LT_BY = "soft_lifetime_bytes ",
            IPSEC_SOFT_LT_ADD = "soft_lifetime_addtime ",
            IPSEC_SOFT_LT_USE = "soft_lifetime_usetime ",
            IPSEC_DEFAULT_S_TIME = "3600",   
            IPSEC_MIN_AUTH_BITS = "min_auth_bits ",
            IPSEC_MAX_AUTH_BITS = "max_auth_bits ",
            IPSEC_MIN_ENC_BITS = "min_encrypt_bits ",
            IPSEC_MAX_ENC_BITS = "max_encrypt_bits ",
            IPSEC_PFS = "pfs",
            IPSEC_LOCAL_ID = "identity_local ",
            IPSEC_REMOTE_ID = "identity_remote ",
            IPSEC_NULL_ADDR = "0.0.0.0/0",
            IPSEC_REPLAY_WIN_LEN = "replay_win_len ",
            IPSEC_DEFAULT_REPLAY_WIN_LEN = "0",
            IPSEC_LOCAL_PORT_SPEC = "local_port_specific",
            IPSEC_REMOTE_PORT_SPEC = "remote_port_specific",
            IPSEC_PROTOCOL_SPEC = "protocol_specific",
            IPSEC_TAIL = "}";                  

        // definitions for IPsec selectors
        internal static string
            IPSEC_SEL_TYPE = "IPSEC_SEL_TYPE",
            IPSEC_SEL_ADDR = "IPSEC_SEL_ADDR",
            IPSEC_SEL_MASK = "IPSEC_SEL_MASK",
            IPSEC_SEL_SA = "IPSEC_SEL_SA",
            IPSEC_SEL_GW = "IPSEC_SEL_GW",
            IPSEC_SEL_REM = "remote",
            IPSEC_SEL_LOC = "local",
            IPSEC_SEL_INB = "inbound",
            IPSEC_SEL_OUTB = "outbound",
            IPSEC_SEL_PRO_6 = "protocol 6 (TCP)",
            IPSEC_SEL_PRO_17 = "protocol 17 (UDP)",
            IPSEC_SEL_REM_PORT = "remote_port",
            IPSEC_SEL_REM_PORT_80 = "remote_port 80 (HTTP)",
            IPSEC_SEL_LOC_PORT_80 = "local_port 80 (HTTP)",
            IPSEC_SEL_PORT = "IPSEC_SEL_PORT",
            IPSEC_SEL_MAN = "self defined",
            IPSEC_SEL_CONTENT = "IPSEC_SEL_CONTENT",
            IPSEC_SEL_ZERO_ADDR = "0.0.0.0";

        // definitions for data item in access lists
        internal static int
            IPSEC_ENC_ALG_INDEX = 0,
            IPSEC_AUTH_ALG_INDEX = 1,
            IPSEC_HARD_LT_ADD_INDEX = 2,
            IPSEC_HARD_LT_USE_INDEX = 3,
            IPSEC_SOFT_LT_ADD_INDEX = 4,
            IPSEC_SOFT_LT_USE_INDEX = 5,
            IPSEC_PFS_INDEX = 6,
            IPSEC_REPLAY_WIN_LEN_INDEX = 7,
            IPSEC_LOCAL_PORT_SPEC_INDEX = 8,
            IPSEC_REMOTE_PORT_SPEC_INDEX = 9,
            IPSEC_PROTOCOL_SPEC_INDEX = 10,
            IPSEC_SOURCE_ADDRESS_SPEC_INDEX = 11;

        /// <summary>
        /// The brackets are part of the stored value, as with IKE_HEADER, which IKESection writes
        /// as-is on its own line after a blank line.
        /// </summary>
        internal static String
            KEYS_HEADER = "[KEYS]";

        internal static String
            IKE_HEADER = "[IKE]",
            IKE_VERSION = "IKE_VERSION: ",                     
            IKE_DNS = "DNS_SERVER: ",
            IKE_ADDR = "ADDR: ",
            IKE_ADDR_MASK = "255.255.255.255",
            IKE_MODE = "MODE: ",                    
            IKE_SEND_NOTIFICATION = "SEND_NOTIFICATION: ",
            IKE_ID_TYPE = "ID_TYPE: ",
            IKE_FQDN = "FQDN: ",
            IKE_REMOTE_ID_TYPE = "REMOTE_ID_TYPE: ",
            IKE_REMOTE_ID = "REMOTE_IDENTITY: ",
            IKE_SKIP_REMOTE_ID_CHECK = "SKIP_REMOTE_ID_CHECK: ",
            IKE_GROUP_DESCRIPTION_II = "GROUP_DESCRIPTION_II: ",
            IKE_USE_COMMIT = "USE_COMMIT: ",                      
            IKE_INITIAL_CONTACT = "INITIAL_CONTACT: ",
            IKE_REPLAY_STATUS = "REPLAY_STATUS: ",
            IKE_RESPONDER_LIFETIME = "RESPONDER_LIFETIME: ",
            IKE_CRACK_LAM_TYPE = "CRACK_LAM_TYPE: ",
            IKE_CRACK_PW = "PASSWORD",
            IKE_CRACK_SI = "SECURID",
            IKE_CRACK_OTP = "OTP",
            IKE_CRACK_CR = "CHALLENGE_RESP",
            IKE_CRACK_LAM_USERNAME = "CRACK_LAM_USERNAME: ",
            IKE_CRACK_LAM_PASSWORD = "CRACK_LAM_PASSWORD: ",
            IKE_PRESHARED_KEYS = "PRESHARED_KEYS: ",
            IKE_PRESHARED_KEYS_VALUE = " ",
            IKE_PRESHARED_FORMAT = "FORMAT: ",
            IKE_PRESHARED_KEY = "KEY: ",
            IKE_CISCO_CRACK_USERS = "CrackUsers",
            IKE_USE_INTERNAL_ADDR = "USE_INTERNAL_ADDR: ",
            IKE_SEND_CERT = "SEND_CERT: ",
            IKE_USE_NAT_PROBE = "USE_NAT_PROBE: ",
            IKE_ESP_UDP_PORT = "ESP_UDP_PORT: ",            
            IKE_ZERO_PORT = "0",            
            IKE_USE_XAUTH = "USE_XAUTH: ",
            IKE_USE_CACHE = "USE_CACHE: ",
            IKE_TOKENTYPE = "TOKEN_TYPE: ",
            IKE_IPSEC_EXPIRE = "IPSEC_EXPIRE: ",
            IKE_USE_MODE_CFG = "USE_MODE_CFG: ",
            IKE_DPD_HEARTBEAT = "DPD_HEARTBEAT: ",
            IKE_DEFAULT_DPD_HEARTBEAT = "90",
            IKE_NAT_KEEPALIVE = "NAT_KEEPALIVE: ",
            IKE_DEFAULT_NAT_KEEPALIVE = "60",
            IKE_REKEY_THRESHOLD = "REKEYING_THRESHOLD: ",
            IKE_DEFAULT_REKEY_THRESHOLD = "90",
            IKE_EAP_PROTOCOL = "EAP_PROTOCOL: ",
            IKE_EAP_REALM_PREFIX = "EAP_REALM_PREFIX: ",            
            IKE_EAP_MANUAL_REALM = "EAP_MANUAL_REALM: ",
            IKE_EAP_MANUAL_USERNAME = "EAP_MANUAL_USERNAME: ",
            IKE_EAP_HIDE_IDENTITY = "EAP_HIDE_IDENTITY: ",
            IKE_PROPOSALS = "PROPOSALS: ",            
            IKE_OWN_CERT_TYPE = "OWN_CERT_TYPE: ",
            IKE_TRUE = "TRUE",
	        IKE_FALSE = "FALSE",
	        IKE_MAIN_MODE = "Main",
            IKE_AGGR_MODE = "Aggressive",
            IKE_EAP_SIM = "18",
            IKE_EAP_AKA = "23",
            IKE_EMPTY = "",
            IKE_MASK = "255.255.255.255",
            IKE_PRESHARED_STRING_FORMAT = "STRING_FORMAT",
            IKE_PRESHARED_HEX_FORMAT = "HEX_FORMAT",
            IKE_ID_IPV4 = "1",
            IKE_ID_FQDN = "2",
            IKE_ID_RFC822 = "3",
            IKE_ID_IPV6 = "5",
            IKE_ID_CERT_OWNER = "9",
            IKE_ID_VENDOR_SPE = "11",
            IKE_ID_NOKIA_CRACK = "129",
            IKE_OWN_CERT_USER = "USER",
            IKE_OWN_CERT_DEVICE = "DEVICE",
            IKE_ENC_ALG = "ENC_ALG: ",
            IKE_AUTH_METHOD = "AUTH_METHOD: ",
            IKE_HASH_ALG = "HASH_ALG: ",
            IKE_GROUP_DESCRIPTION = "GROUP_DESCRIPTION: ",
            IKE_GROUP_TYPE = "GROUP_TYPE: ",
            IKE_LIFETIME_KBYTES = "LIFETIME_KBYTES: ",
            IKE_DEFAULT_LIFETIME_KBYTES = "0",
            IKE_LIFETIME_SECONDS = "LIFETIME_SECONDS: ",
            IKE_DEFAULT_LIFETIME_SECONDS = "86400",
            IKE_PRF = "PRF: ",
            IKE_NONE = "NONE",
            IKE_PRF_NONE = "Same as used in hash algorithm",
            IKE_DES3_CBC_MAC = "3DES-CBC-MAC",
            IKE_IKEV1 = "1",
            IKE_IKEV2 = "2",
            IKE_CRACK = "IKE-CRACK",
            IKE_PRE_SHARED = "PRE-SHARED",
            IKE_RSA_SIGNATURES = "RSA_SIGNATURES",
            IKE_DSS_SIGNATURES = "DSS_SIGNATURES",
            IKE_DES = "DES-CBC",
            IKE_DES3 = "3DES-CBC",
            IKE_AES128 = "AES128-CBC",
            IKE_AES192 = "AES192-CBC",
            IKE_AES256 = "AES256-CBC",
            IKE_SHA1 = "SHA1",
            IKE_MD5 = "MD5",
            IKE_MODP_768 = "MODP_768",
            IKE_MODP_1024 = "MODP_1024",
            IKE_MODP_1536 = "MODP_1536",
            IKE_MODP_2048 = "MODP_2048",
            IKE_DEFAULT_GROUP_TYPE = "DEFAULT";

        /// <summary>
        /// Each extension keeps its leading dot. The .der and .pem entries differ from the der and
        /// pem type strings in the certificate blocks below only by that dot.
        /// </summary>
        internal static String
            VPN_FILE = ".vpn",
            POL_FILE = ".pol",
            PIN_FILE = ".pin",
            CER_FILE = ".cer",
            KEY_FILE = ".key",
            DER_FILE = ".der",
            PEM_FILE = ".pem",
            PKCS12_FILE = ".p12",
            VPC_FILE = ".vpc";

        /// <summary>
        /// The sub-keys begin with two spaces, so they appear indented when written beneath the
        /// CAs: key. CA_FORMAT has the same text as USER_CERT_FORMAT, so the two cannot be told
        /// apart by text alone. The default name ca-1.cer is CA_DEFAULT_PREFIX, the number 1 and
        /// CA_DEFAULT_POSTFIX joined. CA_CERT_PATH has no colon, unlike the keys written as line
        /// prefixes.
        /// </summary>
        internal static String
            CA = "CAs: ",                        
            CA_FORMAT = "  FORMAT: ",
            CA_FORMAT_NAME = "NAME",
            CA_DATA = "  DATA: ",
            CA_DEFAULT_DATA = "ca-1.cer",
            CA_DEFAULT_PREFIX = "ca-",
            CA_DEFAULT_NAME = "-ca-",
            CA_DEFAULT_POSTFIX = ".cer",
            CA_CERT_PATH = "CA_CERT_PATH",
            CA_FORMAT_BIN = "BIN",
            CA_FORMAT_KEYID = "KEYID",
            CA_FORMAT_APPLUID = "APPLUID",
            CA_PRIMARY_TYPE = "der",
            CA_SECONDARY_TYPE = "pem";

        /// <summary>
        /// Because ica- ends with ca-, a substring test for CA_DEFAULT_PREFIX also matches
        /// intermediate names such as ica-1.cer, while a StartsWith test does not.
        /// </summary>
        internal static String
            GUI_ICA_NODE = "iCA",
            ICA_DEFAULT_PREFIX = "ica-",
            ICA_DEFAULT_NAME = "-ica-";

                // definitions for User certificate
        internal static String
            USER_CERT = "OWN_CERTS: ",
            USER_CERT_FORMAT = "  FORMAT: ",
            USER_CERT_FORMAT_BIN = "BIN",
            USER_CERT_FORMAT_NAME = "NAME",
            USER_CERT_DEFAULT_NAME = "user-1.cer",
            USER_CERT_DATA = "  DATA: ",
            USER_CERT_PATH = "USER_CERT_REAL_DATA: ",
            USER_CERT_ID_AS_RFC822 = "  IDENTITY_AS_RFC822NAME: ",
            USER_CERT_ID_AS_RFC822_YES = "1",
            USER_CERT_ID_AS_RFC822_NO = "0",
            USER_CERT_RFC822NAME = "  RFC822NAME_FQDN: ",
            USER_CERT_SUBJ_DN = "  SUBJECT_DN_SUFFIX: ",
            USER_CERT_PRIMARY_TYPE = "der",
            USER_CERT_SECONDARY_TYPE = "pem";

        // definitions for User certificates private key
        internal static String
            PRIVATE_KEY = "PRIVATE_KEY: ",
            PRIVATE_KEY_FORMAT = "  PRIVATE_KEY_FORMAT: ",
            PRIVATE_KEY_LENGTH = "  PRIVATE_KEY_LENGTH: ",
            PRIVATE_KEY_FORMAT_BIN = "BIN",
            PRIVATE_KEY_DEFAULT_NAME = "user-1.key",
            PRIVATE_KEY_DATA = "  PRIVATE_KEY_DATA: ",
            PRIVATE_KEY_PATH = "PRIVATE_KEY_REAL_DATA: ",
            PRIVATE_KEY_LENGTH_1024 = "1024",
            PRIVATE_KEY_LENGTH_2048 = "2048";

        // definitions for information section
        internal static String
            INFO_POLICYNAME = "[POLICYNAME]",
            INFO_POLICYVERSION = "[POLICYVERSION]",
            INFO_POLICYDESCRIPTION = "[POLICYDESCRIPTION]",
            INFO_POLICYISSUER = "[ISSUERNAME]",
            INFO_POLICYCONTACT = "[CONTACTINFO]";
            
        /// <summary>
        /// Unlike the IKE keys, these end in no colon and space, so written as a line prefix one
        /// would run straight into its value. They share their stems with PKCS and VPC in
        /// ParameterType.
        /// </summary>
        internal static String
            PKCS_FILE_PATH = "PKCS_FILE_PATH",
            VPC_FILE_PATH = "VPC_FILE_PATH";

            
        /// <summary>
        /// The header keeps its brackets like [IKE]. HTTP_PROXY ends in a colon with no following
        /// space, and PROXY_ADDRESS and PORT carry no separator at all. The string HTTP_PROXY is
        /// separate from ParameterType.HTTP_PROXY, which is 32. GeneralProxyManager stores and
        /// reads proxy parameters under whatever name its caller passes.
        /// </summary>
        internal static String
            GENERAL_HEADER = "[General]",
            HTTP_PROXY = "HTTP_PROXY:",
            PROXY_ADDRESS = "PROXY_ADDRESS",
            PORT = "PORT";            
    }
}
