#!/usr/bin/env bash
# Stand-in for the update sequence numbers (USNs) of Active Directory, which slapd does not keep (the
# contrib usn overlay is in no Debian package): the step a domain controller takes on the changes it
# commits. "usn.sh DN..." gives each entry the next USN as uSNChanged (one USN a change, in order) and
# publishes the last as the RootDSE's highestCommittedUSN (start.sh's olcRootDSE file, which slapd
# reads again when cn=config sets it); with no DN it publishes the highest USN the directory holds.
# "usn.sh --off" takes highestCommittedUSN away (a directory without USNs, as start.sh leaves it).
# The ActiveRoles service mirrors the domain's USN: its edsvaHighestCommittedUsn (RootDSE and the
# domain entry) follows the same number; "--off" puts back rootdse.ldif's fixed one.
# "usn.sh --links DN..." stands for a change of the entries' links or back links alone (a group's
# members), which uSNChanged doesn't count: each entry gets the next USN as the service's
# edsaUsnChanged, and the last is published as the RootDSE's edsvaHighestCommittedUsn only.
# Run as root (ldapi:///), after start.sh.
set -euo pipefail
url="ldap://127.0.0.1:389"
admin="cn=admin,dc=example,dc=local"
password="secret"
rootdse=/etc/ldap/adlike-rootdse.ldif
here="$(cd "$(dirname "$0")" && pwd)"
attr=uSNChanged
if [ "${1:-}" = "--links" ]; then attr=edsaUsnChanged; shift; fi

if [ "${1:-}" != "--off" ]; then
  usn="$( { sed -n 's/^highestCommittedUSN: //p' "$rootdse"; echo 0
            ldapsearch -x -LLL -H "$url" -D "$admin" -w "$password" -b "dc=example,dc=local" "(|(uSNChanged=*)(edsaUsnChanged=*))" uSNChanged edsaUsnChanged |
              sed -n 's/^\(uSNChanged\|edsaUsnChanged\): //p'; } | sort -n | tail -1)"
  for dn in "$@"; do
    usn=$((usn + 1))
    printf 'dn: %s\nchangetype: modify\nreplace: %s\n%s: %s\n' "$dn" "$attr" "$attr" "$usn" |
      ldapmodify -x -H "$url" -D "$admin" -w "$password" >/dev/null
  done
fi
if [ "$attr" = uSNChanged ]; then
  sed -i '/^highestCommittedUSN:/d' "$rootdse"
  if [ "${1:-}" != "--off" ]; then echo "highestCommittedUSN: $usn" >> "$rootdse"
  else usn="$(sed -n 's/^edsvaHighestCommittedUsn: //p' "$here/rootdse.ldif")"; fi
  printf 'dn: dc=example,dc=local\nchangetype: modify\nreplace: edsvaHighestCommittedUsn\nedsvaHighestCommittedUsn: %s\n' "$usn" |
    ldapmodify -x -H "$url" -D "$admin" -w "$password" >/dev/null
fi
sed -i "s/^edsvaHighestCommittedUsn: .*/edsvaHighestCommittedUsn: $usn/" "$rootdse"

ldapmodify -Q -Y EXTERNAL -H ldapi:/// >/dev/null <<MOD
dn: cn=config
changetype: modify
delete: olcRootDSE
-
add: olcRootDSE
olcRootDSE: $rootdse
MOD
