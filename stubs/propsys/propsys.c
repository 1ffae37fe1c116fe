// Stand-in for the Windows Property System (propsys.dll, part of Windows, not rebuilt). It lists a
// fixed catalogue: the file properties that the file-system stand-in (stubs/TLLibNative/Utility.cs
// GetSystemPropertiesByName) can answer, and the full-text entry System.Generic.String, so that
// the catalogue of TLLibCommon/Common/SystemProperty.cs is filled under Mono. The COM objects are static
// and keep the vtable order of the interfaces declared in TLLibCommon/Common/PropVariant.cs. Methods
// nobody calls answer E_NOTIMPL; there are no property stores, keys or enum lists here.
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;

#define S_OK ((HRESULT)0)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_POINTER ((HRESULT)0x80004003)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)

// VarEnum
#define VT_UI8 21
#define VT_LPWSTR 31
#define VT_FILETIME 64

// PROPDESC_DISPLAYTYPE
#define PDDT_STRING 0
#define PDDT_NUMBER 1
#define PDDT_DATETIME 3

// PROPDESC_TYPE_FLAGS
#define PDTF_CANGROUPBY 0x00000008u
#define PDTF_ISVIEWABLE 0x00000080u

// Strings

// UTF-8 to a malloc'ed UTF-16 string; the caller (the marshaller) frees it with free. Only
// characters of the Basic Multilingual Plane occur in the catalogue.
static WCHAR *utf16_dup(const char *text)
{
	const unsigned char *s = (const unsigned char *)text;
	size_t length = strlen(text);
	WCHAR *result = malloc((length + 1) * sizeof(WCHAR));
	size_t n = 0;
	if (result == NULL) return NULL;
	while (*s != 0)
	{
		if (*s < 0x80)
		{
			result[n++] = *s++;
		}
		else if ((*s & 0xE0) == 0xC0 && s[1] != 0)
		{
			result[n++] = (WCHAR)(((s[0] & 0x1F) << 6) | (s[1] & 0x3F));
			s += 2;
		}
		else if ((*s & 0xF0) == 0xE0 && s[1] != 0 && s[2] != 0)
		{
			result[n++] = (WCHAR)(((s[0] & 0x0F) << 12) | ((s[1] & 0x3F) << 6) | (s[2] & 0x3F));
			s += 3;
		}
		else
		{
			result[n++] = 0xFFFD;
			s++;
		}
	}
	result[n] = 0;
	return result;
}

static HRESULT out_string(const char *text, WCHAR **ppsz)
{
	if (ppsz == NULL) return E_POINTER;
	*ppsz = utf16_dup(text);
	return *ppsz != NULL ? S_OK : E_OUTOFMEMORY;
}

// Every object is static: QueryInterface answers with the object itself, and AddRef and Release
// count nothing. Slots that nobody calls share one function that answers E_NOTIMPL; on the
// platforms here a function ignores the arguments it does not declare.
static HRESULT QueryInterface(void *self, const void *riid, void **ppv)
{
	(void)riid;
	if (ppv == NULL) return E_POINTER;
	*ppv = self;
	return S_OK;
}

static uint32_t AddRef(void *self)
{
	(void)self;
	return 1;
}

static HRESULT NotImplemented()
{
	return E_NOTIMPL;
}

// IPropertyDescription: one object for each catalogue entry.

typedef struct Description
{
	void **vtbl;
	const char *canonicalName;
	const char *displayName;
	uint32_t varType;
	int32_t displayType;
} Description;

static HRESULT GetCanonicalName(Description *self, WCHAR **ppszName)
{
	return out_string(self->canonicalName, ppszName);
}

// VARTYPE is 16 bits, but the managed declaration reads a 32-bit VarEnum: all of it is written.
static HRESULT GetPropertyType(Description *self, uint32_t *pvartype)
{
	if (pvartype == NULL) return E_POINTER;
	*pvartype = self->varType;
	return S_OK;
}

static HRESULT GetDisplayName(Description *self, WCHAR **ppszName)
{
	return out_string(self->displayName, ppszName);
}

// Every entry can be grouped by and is viewable.
static HRESULT GetTypeFlags(Description *self, uint32_t mask, uint32_t *ppdtFlags)
{
	(void)self;
	if (ppdtFlags == NULL) return E_POINTER;
	*ppdtFlags = (PDTF_CANGROUPBY | PDTF_ISVIEWABLE) & mask;
	return S_OK;
}

// No entry is hidden.
static HRESULT GetViewFlags(Description *self, uint32_t *ppdvFlags)
{
	(void)self;
	if (ppdvFlags == NULL) return E_POINTER;
	*ppdvFlags = 0;
	return S_OK;
}

static HRESULT GetDisplayType(Description *self, int32_t *pdisplaytype)
{
	if (pdisplaytype == NULL) return E_POINTER;
	*pdisplaytype = self->displayType;
	return S_OK;
}

// In the order of IPropertyDescription in PropVariant.cs, up to GetEnumTypeList.
static void *description_vtbl[] =
{
	QueryInterface, AddRef, AddRef,
	NotImplemented, GetCanonicalName, GetPropertyType, GetDisplayName, NotImplemented,
	GetTypeFlags, GetViewFlags, NotImplemented, GetDisplayType, NotImplemented, NotImplemented,
	NotImplemented, NotImplemented, NotImplemented, NotImplemented, NotImplemented, NotImplemented,
	NotImplemented,
};

// The catalogue: the full-text entry, then the file properties the file-system stand-in answers.
static Description descriptions[] =
{
	{ description_vtbl, "System.Generic.String", "すべてのテキスト", VT_LPWSTR, PDDT_STRING },
	{ description_vtbl, "System.FileName", "ファイル名", VT_LPWSTR, PDDT_STRING },
	{ description_vtbl, "System.ItemNameDisplay", "名前", VT_LPWSTR, PDDT_STRING },
	{ description_vtbl, "System.ItemTypeText", "種類", VT_LPWSTR, PDDT_STRING },
	{ description_vtbl, "System.ItemFolderPathDisplay", "フォルダーのパス", VT_LPWSTR, PDDT_STRING },
	{ description_vtbl, "System.ItemPathDisplay", "パス", VT_LPWSTR, PDDT_STRING },
	{ description_vtbl, "System.DateModified", "更新日時", VT_FILETIME, PDDT_DATETIME },
	{ description_vtbl, "System.DateCreated", "作成日時", VT_FILETIME, PDDT_DATETIME },
	{ description_vtbl, "System.Size", "サイズ", VT_UI8, PDDT_NUMBER },
};

#define DESCRIPTION_COUNT ((uint32_t)(sizeof(descriptions) / sizeof(descriptions[0])))

// IPropertyDescriptionList: the whole catalogue.

static HRESULT GetCount(void *self, uint32_t *pcElem)
{
	(void)self;
	if (pcElem == NULL) return E_POINTER;
	*pcElem = DESCRIPTION_COUNT;
	return S_OK;
}

static HRESULT GetAt(void *self, uint32_t iElem, const void *riid, void **ppv)
{
	(void)self;
	(void)riid;
	if (ppv == NULL) return E_POINTER;
	*ppv = iElem < DESCRIPTION_COUNT ? &descriptions[iElem] : NULL;
	return *ppv != NULL ? S_OK : E_NOTIMPL;
}

static void *list_vtbl[] = { QueryInterface, AddRef, AddRef, GetCount, GetAt };
static void *description_list[] = { list_vtbl };

// IPropertySystem: whatever the filter, EnumeratePropertyDescriptions gives the whole catalogue.

static HRESULT EnumeratePropertyDescriptions(void *self, uint32_t filterOn, const void *riid, void **ppv)
{
	(void)self;
	(void)filterOn;
	(void)riid;
	if (ppv == NULL) return E_POINTER;
	*ppv = description_list;
	return S_OK;
}

static void *system_vtbl[] =
{
	QueryInterface, AddRef, AddRef,
	NotImplemented, NotImplemented, NotImplemented, EnumeratePropertyDescriptions,
};
static void *property_system[] = { system_vtbl };

int PSGetPropertySystem(const void *riid, void **ppv)
{
	(void)riid;
	if (ppv == NULL) return E_POINTER;
	*ppv = property_system;
	return S_OK;
}
