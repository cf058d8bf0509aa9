#!/bin/sh
# Stands in for the help viewers' content managers (hlpctntmgr.exe of Microsoft Help Viewer
# v2.0-v2.3, helplibmanager.exe of v1.0), which the help installer starts by these names.
# Copy it under those names; each call appends its arguments to <name>.log beside the copy.
# An uninstall exits 0; an install exits 0 only when the .msha named by /sourceUri or
# /sourceMedia (a path with backslashes) exists.
log="$(dirname "$0")/$(basename "$0" .exe).log"
printf '%s\n' "$*" >> "$log"
msha=
uninstall=
while [ $# -gt 0 ]; do
	case "$1" in
		/uninstall) uninstall=1 ;;
		/operation) [ "$2" = uninstall ] && uninstall=1 ;;
		/sourceUri|/sourceMedia) msha=$(printf '%s' "$2" | tr '\\' '/') ;;
	esac
	shift
done
[ -n "$uninstall" ] && exit 0
[ -n "$msha" ] && [ -f "$msha" ]
