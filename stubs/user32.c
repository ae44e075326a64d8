/* Stand-in for the Windows library User32.dll, so that URLComboBox runs under Mono on Linux.
   Only GetComboBoxInfo, which the control calls; the one window it knows is the one it is given. */
#include <stdint.h>

typedef struct
{
	int32_t left, top, right, bottom;
} RECT;

typedef struct
{
	uint32_t cbSize;
	RECT rcItem;
	RECT rcButton;
	uint32_t stateButton;
	void *hwndCombo;
	void *hwndItem;
	void *hwndList;
} COMBOBOXINFO;

int32_t GetComboBoxInfo(void *hwndCombo, COMBOBOXINFO *info)
{
	if(info->cbSize != sizeof(COMBOBOXINFO)) return 0;
	info->hwndCombo = hwndCombo;
	info->hwndItem = hwndCombo;
	return 1;
}
