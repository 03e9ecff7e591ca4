/* Stand-in for asusnatnln.dll, the server build of the NAT tunnel SDK (DllImports of
 * HomeBox_Server/src/natform.cs): 64-wide event strings and app_data. Behaviour and setting: natnl_stub.h. */
#define NATNL_LIB "asusnatnln"
#define NATNL_TXT 64
#define NATNL_APP_DATA
#include "natnl_stub.h"
