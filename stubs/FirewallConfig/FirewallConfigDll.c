/* Stand-in for FirewallConfigDll.dll, the native Windows Firewall helper that 035's
 * FirewallConfigWrapper imports; only the exports the Core Server and the Event Receiver call.
 * This machine runs no firewall, so a port is reachable once a program listens on it; the
 * stand-in keeps, for the life of the process, the ports opened for each side (the console's
 * WCF port, the console's port) and, as the Windows helper does, answers 0 on success and
 * nonzero on failure: opening a port outside 1-65535 or closing one not opened fails.
 * Built by Obvilix.csproj as libFirewallConfigDll.so; Obvilix.dll.config maps the import to it. */
#define MAX_PORTS 64

struct port_set { int ports[MAX_PORTS]; int count; };

static struct port_set console_wcf, console;

static unsigned int open_port(struct port_set *set, int port)
{
    int i;
    if (port < 1 || port > 65535)
        return 1;
    for (i = 0; i < set->count; i++)
        if (set->ports[i] == port)
            return 0;
    if (set->count == MAX_PORTS)
        return 1;
    set->ports[set->count++] = port;
    return 0;
}

static unsigned int close_port(struct port_set *set, int port)
{
    int i;
    for (i = 0; i < set->count; i++)
        if (set->ports[i] == port) {
            set->ports[i] = set->ports[--set->count];
            return 0;
        }
    return 1;
}

unsigned int OpenFirewallPort_ConsoleWCF(int port) { return open_port(&console_wcf, port); }
unsigned int CloseFirewallPort_ConsoleWCF(int port) { return close_port(&console_wcf, port); }
unsigned int OpenFirewallPort_Console(int port) { return open_port(&console, port); }
unsigned int CloseFirewallPort_Console(int port) { return close_port(&console, port); }
