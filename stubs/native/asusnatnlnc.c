/* Stand-in for asusnatnlnc.dll, the client build of the NAT tunnel SDK (DllImports of
 * SelriNex/src/Utility/natsdkclient.cs): 32-wide event strings. Behaviour and setting: natnl_stub.h. */
#define NATNL_LIB "asusnatnlnc"
#define NATNL_TXT 32
#include "natnl_stub.h"
