// Stand-in for the Windows Property System (propsys.dll, part of Windows, not rebuilt). It lists a
// fixed catalogue: the file properties that the file-system stand-in (stubs/TLLibNative/Utility.cs
// GetSystemPropertiesByName) can answer, and the full-text entry System.Generic.String, so that
// the catalogue of 007 Common/SystemProperty.cs is filled under Mono. The COM objects are static
// and keep the vtable order of the interfaces declared in 007 Common/PropVariant.cs. Methods
// nobody calls answer E_NOTIMPL; there are no property stores, keys or enum lists here.
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;

#define S_OK ((HRESULT)0)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_POINTER ((HRESULT)0x80004003)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define TYPE_E_ELEMENTNOTFOUND ((HRESULT)0x8002802B)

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

typedef struct Guid
{
	uint32_t data1;
	uint16_t data2;
	uint16_t data3;
	uint8_t data4[8];
} Guid;

typedef struct PropertyKey
{
	Guid fmtid;
	uint32_t pid;
} PropertyKey;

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

// Compares a UTF-16 name with an ASCII canonical name, case-sensitively.
static int same_name(const WCHAR *name, const char *canonical)
{
	while (*name != 0 && *canonical != 0 && *name == (unsigned char)*canonical)
	{
		name++;
		canonical++;
	}
	return *name == 0 && *canonical == 0;
}

// IPropertyDescription

typedef struct Description Description;

typedef struct DescriptionVtbl
{
	HRESULT (*QueryInterface)(Description *self, const Guid *riid, void **ppv);
	uint32_t (*AddRef)(Description *self);
	uint32_t (*Release)(Description *self);
	HRESULT (*GetPropertyKey)(Description *self, PropertyKey *pkey);
	HRESULT (*GetCanonicalName)(Description *self, WCHAR **ppszName);
	HRESULT (*GetPropertyType)(Description *self, uint32_t *pvartype);
	HRESULT (*GetDisplayName)(Description *self, WCHAR **ppszName);
	HRESULT (*GetEditInvitation)(Description *self, WCHAR **ppszInvite);
	HRESULT (*GetTypeFlags)(Description *self, uint32_t mask, uint32_t *ppdtFlags);
	HRESULT (*GetViewFlags)(Description *self, uint32_t *ppdvFlags);
	HRESULT (*GetDefaultColumnWidth)(Description *self, uint32_t *pcxChars);
	HRESULT (*GetDisplayType)(Description *self, int32_t *pdisplaytype);
	HRESULT (*GetColumnState)(Description *self, uint32_t *pcsFlags);
	HRESULT (*GetGroupingRange)(Description *self, int32_t *pgr);
	HRESULT (*GetRelativeDescriptionType)(Description *self, int32_t *prdt);
	HRESULT (*GetRelativeDescription)(Description *self, const void *propvar1, const void *propvar2, WCHAR **ppszDesc1, WCHAR **ppszDesc2);
	HRESULT (*GetSortDescription)(Description *self, int32_t *psd);
	HRESULT (*GetSortDescriptionLabel)(Description *self, int32_t fDescending, WCHAR **ppszDescription);
	HRESULT (*GetAggregationType)(Description *self, int32_t *paggtype);
	HRESULT (*GetConditionType)(Description *self, int32_t *pcontype, int32_t *popDefault);
	HRESULT (*GetEnumTypeList)(Description *self, const Guid *riid, void **ppv);
} DescriptionVtbl;

struct Description
{
	const DescriptionVtbl *vtbl;
	const char *canonicalName;
	const char *displayName;
	uint32_t varType;
	int32_t displayType;
};

static HRESULT description_QueryInterface(Description *self, const Guid *riid, void **ppv)
{
	(void)riid;
	if (ppv == NULL) return E_POINTER;
	*ppv = self;
	return S_OK;
}

static uint32_t description_AddRef(Description *self)
{
	(void)self;
	return 1;
}

static uint32_t description_Release(Description *self)
{
	(void)self;
	return 1;
}

static HRESULT description_GetPropertyKey(Description *self, PropertyKey *pkey)
{
	(void)self;
	if (pkey != NULL) memset(pkey, 0, sizeof(*pkey));
	return E_NOTIMPL;
}

static HRESULT description_GetCanonicalName(Description *self, WCHAR **ppszName)
{
	return out_string(self->canonicalName, ppszName);
}

// VARTYPE is 16 bits, but the managed declaration reads a 32-bit VarEnum: all of it is written.
static HRESULT description_GetPropertyType(Description *self, uint32_t *pvartype)
{
	if (pvartype == NULL) return E_POINTER;
	*pvartype = self->varType;
	return S_OK;
}

static HRESULT description_GetDisplayName(Description *self, WCHAR **ppszName)
{
	return out_string(self->displayName, ppszName);
}

static HRESULT description_GetEditInvitation(Description *self, WCHAR **ppszInvite)
{
	(void)self;
	if (ppszInvite != NULL) *ppszInvite = NULL;
	return E_NOTIMPL;
}

// Every entry can be grouped by and is viewable.
static HRESULT description_GetTypeFlags(Description *self, uint32_t mask, uint32_t *ppdtFlags)
{
	(void)self;
	if (ppdtFlags == NULL) return E_POINTER;
	*ppdtFlags = (PDTF_CANGROUPBY | PDTF_ISVIEWABLE) & mask;
	return S_OK;
}

// No entry is hidden.
static HRESULT description_GetViewFlags(Description *self, uint32_t *ppdvFlags)
{
	(void)self;
	if (ppdvFlags == NULL) return E_POINTER;
	*ppdvFlags = 0;
	return S_OK;
}

static HRESULT description_GetDefaultColumnWidth(Description *self, uint32_t *pcxChars)
{
	(void)self;
	if (pcxChars != NULL) *pcxChars = 0;
	return E_NOTIMPL;
}

static HRESULT description_GetDisplayType(Description *self, int32_t *pdisplaytype)
{
	if (pdisplaytype == NULL) return E_POINTER;
	*pdisplaytype = self->displayType;
	return S_OK;
}

static HRESULT description_GetColumnState(Description *self, uint32_t *pcsFlags)
{
	(void)self;
	(void)pcsFlags;
	return E_NOTIMPL;
}

static HRESULT description_GetGroupingRange(Description *self, int32_t *pgr)
{
	(void)self;
	(void)pgr;
	return E_NOTIMPL;
}

static HRESULT description_GetRelativeDescriptionType(Description *self, int32_t *prdt)
{
	(void)self;
	if (prdt != NULL) *prdt = 0;
	return E_NOTIMPL;
}

static HRESULT description_GetRelativeDescription(Description *self, const void *propvar1, const void *propvar2, WCHAR **ppszDesc1, WCHAR **ppszDesc2)
{
	(void)self;
	(void)propvar1;
	(void)propvar2;
	if (ppszDesc1 != NULL) *ppszDesc1 = NULL;
	if (ppszDesc2 != NULL) *ppszDesc2 = NULL;
	return E_NOTIMPL;
}

static HRESULT description_GetSortDescription(Description *self, int32_t *psd)
{
	(void)self;
	(void)psd;
	return E_NOTIMPL;
}

static HRESULT description_GetSortDescriptionLabel(Description *self, int32_t fDescending, WCHAR **ppszDescription)
{
	(void)self;
	(void)fDescending;
	if (ppszDescription != NULL) *ppszDescription = NULL;
	return E_NOTIMPL;
}

static HRESULT description_GetAggregationType(Description *self, int32_t *paggtype)
{
	(void)self;
	(void)paggtype;
	return E_NOTIMPL;
}

static HRESULT description_GetConditionType(Description *self, int32_t *pcontype, int32_t *popDefault)
{
	(void)self;
	(void)pcontype;
	(void)popDefault;
	return E_NOTIMPL;
}

// No entry is enumerated, so there is no enum list.
static HRESULT description_GetEnumTypeList(Description *self, const Guid *riid, void **ppv)
{
	(void)self;
	(void)riid;
	if (ppv != NULL) *ppv = NULL;
	return E_NOTIMPL;
}

static const DescriptionVtbl description_vtbl =
{
	description_QueryInterface,
	description_AddRef,
	description_Release,
	description_GetPropertyKey,
	description_GetCanonicalName,
	description_GetPropertyType,
	description_GetDisplayName,
	description_GetEditInvitation,
	description_GetTypeFlags,
	description_GetViewFlags,
	description_GetDefaultColumnWidth,
	description_GetDisplayType,
	description_GetColumnState,
	description_GetGroupingRange,
	description_GetRelativeDescriptionType,
	description_GetRelativeDescription,
	description_GetSortDescription,
	description_GetSortDescriptionLabel,
	description_GetAggregationType,
	description_GetConditionType,
	description_GetEnumTypeList,
};

// The catalogue: the full-text entry, then the file properties the file-system stand-in answers.
static Description descriptions[] =
{
	{ &description_vtbl, "System.Generic.String", "すべてのテキスト", VT_LPWSTR, PDDT_STRING },
	{ &description_vtbl, "System.FileName", "ファイル名", VT_LPWSTR, PDDT_STRING },
	{ &description_vtbl, "System.ItemNameDisplay", "名前", VT_LPWSTR, PDDT_STRING },
	{ &description_vtbl, "System.ItemTypeText", "種類", VT_LPWSTR, PDDT_STRING },
	{ &description_vtbl, "System.ItemFolderPathDisplay", "フォルダーのパス", VT_LPWSTR, PDDT_STRING },
	{ &description_vtbl, "System.ItemPathDisplay", "パス", VT_LPWSTR, PDDT_STRING },
	{ &description_vtbl, "System.DateModified", "更新日時", VT_FILETIME, PDDT_DATETIME },
	{ &description_vtbl, "System.DateCreated", "作成日時", VT_FILETIME, PDDT_DATETIME },
	{ &description_vtbl, "System.Size", "サイズ", VT_UI8, PDDT_NUMBER },
};

#define DESCRIPTION_COUNT ((uint32_t)(sizeof(descriptions) / sizeof(descriptions[0])))

// IPropertyDescriptionList

typedef struct DescriptionList DescriptionList;

typedef struct DescriptionListVtbl
{
	HRESULT (*QueryInterface)(DescriptionList *self, const Guid *riid, void **ppv);
	uint32_t (*AddRef)(DescriptionList *self);
	uint32_t (*Release)(DescriptionList *self);
	HRESULT (*GetCount)(DescriptionList *self, uint32_t *pcElem);
	HRESULT (*GetAt)(DescriptionList *self, uint32_t iElem, const Guid *riid, void **ppv);
} DescriptionListVtbl;

struct DescriptionList
{
	const DescriptionListVtbl *vtbl;
};

static HRESULT list_QueryInterface(DescriptionList *self, const Guid *riid, void **ppv)
{
	(void)riid;
	if (ppv == NULL) return E_POINTER;
	*ppv = self;
	return S_OK;
}

static uint32_t list_AddRef(DescriptionList *self)
{
	(void)self;
	return 1;
}

static uint32_t list_Release(DescriptionList *self)
{
	(void)self;
	return 1;
}

static HRESULT list_GetCount(DescriptionList *self, uint32_t *pcElem)
{
	(void)self;
	if (pcElem == NULL) return E_POINTER;
	*pcElem = DESCRIPTION_COUNT;
	return S_OK;
}

static HRESULT list_GetAt(DescriptionList *self, uint32_t iElem, const Guid *riid, void **ppv)
{
	(void)self;
	(void)riid;
	if (ppv == NULL) return E_POINTER;
	*ppv = NULL;
	if (iElem >= DESCRIPTION_COUNT) return E_INVALIDARG;
	*ppv = &descriptions[iElem];
	return S_OK;
}

static const DescriptionListVtbl list_vtbl =
{
	list_QueryInterface,
	list_AddRef,
	list_Release,
	list_GetCount,
	list_GetAt,
};

static DescriptionList description_list = { &list_vtbl };

// IPropertySystem

typedef struct PropertySystem PropertySystem;

typedef struct PropertySystemVtbl
{
	HRESULT (*QueryInterface)(PropertySystem *self, const Guid *riid, void **ppv);
	uint32_t (*AddRef)(PropertySystem *self);
	uint32_t (*Release)(PropertySystem *self);
	HRESULT (*GetPropertyDescription)(PropertySystem *self, const PropertyKey *propkey, const Guid *riid, void **ppv);
	HRESULT (*GetPropertyDescriptionByName)(PropertySystem *self, const WCHAR *pszCanonicalName, const Guid *riid, void **ppv);
	HRESULT (*GetPropertyDescriptionListFromString)(PropertySystem *self, const WCHAR *pszPropList, const Guid *riid, void **ppv);
	HRESULT (*EnumeratePropertyDescriptions)(PropertySystem *self, uint32_t filterOn, const Guid *riid, void **ppv);
} PropertySystemVtbl;

struct PropertySystem
{
	const PropertySystemVtbl *vtbl;
};

static HRESULT system_QueryInterface(PropertySystem *self, const Guid *riid, void **ppv)
{
	(void)riid;
	if (ppv == NULL) return E_POINTER;
	*ppv = self;
	return S_OK;
}

static uint32_t system_AddRef(PropertySystem *self)
{
	(void)self;
	return 1;
}

static uint32_t system_Release(PropertySystem *self)
{
	(void)self;
	return 1;
}

// The catalogue has no property keys.
static HRESULT system_GetPropertyDescription(PropertySystem *self, const PropertyKey *propkey, const Guid *riid, void **ppv)
{
	(void)self;
	(void)propkey;
	(void)riid;
	if (ppv != NULL) *ppv = NULL;
	return E_NOTIMPL;
}

static HRESULT system_GetPropertyDescriptionByName(PropertySystem *self, const WCHAR *pszCanonicalName, const Guid *riid, void **ppv)
{
	uint32_t i;
	(void)self;
	(void)riid;
	if (ppv == NULL) return E_POINTER;
	*ppv = NULL;
	if (pszCanonicalName == NULL) return E_INVALIDARG;
	for (i = 0; i < DESCRIPTION_COUNT; ++i)
	{
		if (same_name(pszCanonicalName, descriptions[i].canonicalName))
		{
			*ppv = &descriptions[i];
			return S_OK;
		}
	}
	return TYPE_E_ELEMENTNOTFOUND;
}

static HRESULT system_GetPropertyDescriptionListFromString(PropertySystem *self, const WCHAR *pszPropList, const Guid *riid, void **ppv)
{
	(void)self;
	(void)pszPropList;
	(void)riid;
	if (ppv != NULL) *ppv = NULL;
	return E_NOTIMPL;
}

// Whatever the filter, the whole catalogue: every entry is a viewable, queryable column.
static HRESULT system_EnumeratePropertyDescriptions(PropertySystem *self, uint32_t filterOn, const Guid *riid, void **ppv)
{
	(void)self;
	(void)filterOn;
	(void)riid;
	if (ppv == NULL) return E_POINTER;
	*ppv = &description_list;
	return S_OK;
}

static const PropertySystemVtbl system_vtbl =
{
	system_QueryInterface,
	system_AddRef,
	system_Release,
	system_GetPropertyDescription,
	system_GetPropertyDescriptionByName,
	system_GetPropertyDescriptionListFromString,
	system_EnumeratePropertyDescriptions,
};

static PropertySystem property_system = { &system_vtbl };

int PSGetPropertySystem(const void *riid, void **ppv)
{
	(void)riid;
	if (ppv == NULL) return E_POINTER;
	*ppv = &property_system;
	return S_OK;
}
