/*
 * Kinds of entry in an EPUB guide; UNKNOWN comes first, so it is the default value.
 */
namespace Ralmetra.Core.Epub
{
	public enum GuideItemType
	{
		UNKNOWN,
		COVER,
		TITLE_PAGE,
		TOC,
		INDEX,
		GLOSSARY,
		ACKNOWLEDGEMENTS,
		BIBLIOGRAPHY,
		COLOPHON,
		COPYRIGHT,
		DEDICATION,
		EPIGRAPH,
		FOREWORD,
		LIST_OF_ILUSTRATIONS,
		LIST_OF_TABLES,
		NOTES,
		PREFACE,
		TEXT
	}
}
