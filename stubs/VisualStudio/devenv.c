/* Stand-in for the Visual Studio IDE process (the host program, not rebuilt here). It only runs
 * under the process name devenv until it is closed (Ctrl+C or kill), so that Toolbox.exe sees a
 * running Visual Studio. */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
