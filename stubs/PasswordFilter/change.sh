#!/bin/sh
# Stand-in for a password change on a domain controller as its password filter stores it for the capture agent (009):
# one change (the object's GUID, its type, its new password) as a file in the folder that the agent's stand-in filter
# (PasswordFilter.cs) reads (QC_PASSWORD_FILTER_DIR, default /tmp/qc-password-filter).
# usage: change.sh GUID TYPE PASSWORD
dir=${QC_PASSWORD_FILTER_DIR:-/tmp/qc-password-filter}
mkdir -p "$dir"
file=$(mktemp "$dir/.change.XXXXXX") && printf '%s\n%s\n%s\n' "$1" "$2" "$3" > "$file" && mv "$file" "$file.pwd"
