/* Stand-in for MessageBox of the Windows user32.dll, which has no host here: built as
 * libuser32.so, it prints the caption and the text on standard error and answers 1 (OK). */
#include <stdio.h>

int MessageBox(int hWnd, const char *text, const char *caption, unsigned int type)
{
	fprintf(stderr, "%s: %s\n", caption ? caption : "", text ? text : "");
	return 1;
}
