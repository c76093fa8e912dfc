#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono. The tests that start the console server (028) as a
# process of its own run in a second test run, apart from the tests that open WCF hosts in-process.
# Needs the SQL Server stand-in and slapd running (see README).
set -uo pipefail
cd "$(dirname "$0")/.."
# Mono's LDAP library aborts its reader thread when a connection closes; under Mono's default (preemptive)
# thread suspension that abort can crash the process (SIGSEGV), under the hybrid one it doesn't
export MONO_IOMAP=all MONO_THREADS_SUSPEND=hybrid
log=${TMPDIR:-/tmp}/qc-test.log
: > "$log"
dotnet build Torritix.QuickConnect.sln 2>&1 | tee -a "$log" | grep -E " error |Warn|rror\(s\)|Build succeeded" | tail -5
[ "${PIPESTATUS[0]}" -eq 0 ] || { echo "build failed"; exit 1; }
status=0
# Mono's LDAP library (Novell.Directory.Ldap under System.DirectoryServices) now and then fails in its own
# Connection.shutdown when an entry is disposed, and Mono (arm64) now and then aborts the test host. The tests
# that don't start a server run in two groups (the directory connectors' tests, the rest); in a group's run,
# tests that fail are run again by name (at most five of them, up to three times), and a run that still fails
# or was aborted is run once more whole, at most seven times (the directory group's run fails so about every
# other time).
directory="FullyQualifiedName~Tests.AdConnectors|FullyQualifiedName~Tests.AdsiHelpers|FullyQualifiedName~Tests.ArsConnector|FullyQualifiedName~Tests.CaptureAgent|FullyQualifiedName~Tests.LdapConnectors"
rest="FullyQualifiedName!~MigrationIntoTheRunningServer&FullyQualifiedName!~Tests.OnServer&FullyQualifiedName!~Tests.AdConnectors&FullyQualifiedName!~Tests.AdsiHelpers&FullyQualifiedName!~Tests.ArsConnector&FullyQualifiedName!~Tests.CaptureAgent&FullyQualifiedName!~Tests.LdapConnectors"
group_run() {
  local out="$log.$1" try names count
  for try in 1 2 3 4 5 6 7 8; do
    bash stubs/ldap/usn.sh --off > /dev/null 2>&1  # a delta test's USNs left by an aborted run
    dotnet test tests/Torritix.QuickConnect.Tests.csproj --no-build --filter "$2" > "$out" 2>&1 && { grep -E "Passed!|Failed!" "$out" | tee -a "$log"; return 0; }
    cat "$out"
    names=$(grep -oE "^ +Failed Torritix[A-Za-z0-9_.]+" "$out" | awk '{print $2}' | sort -u)
    count=$(echo "$names" | grep -c .)
    if [ "$count" -ge 1 ] && [ "$count" -le 5 ] && ! grep -q "Test Run Aborted" "$out"; then
      for again in 1 2 3; do
        echo "retrying: $names"
        if dotnet test tests/Torritix.QuickConnect.Tests.csproj --no-build --filter "$(echo "$names" | sed 's/^/FullyQualifiedName~/' | paste -sd'|')" > "$out.retry" 2>&1; then
          cat "$out.retry"
          echo "Passed: $(grep -oE "Passed: +[0-9]+" "$out" | awk '{s+=$2} END {print s+0}')" >> "$log"; grep -E "Passed!" "$out.retry" >> "$log"
          return 0
        fi
        cat "$out.retry"
      done
    fi
    echo "running the $1 tests once more (try $try failed)"
  done
  grep -E "Passed!|Failed!" "$out" >> "$log"
  return 1
}
group_run directory "$directory" || status=1
group_run rest "$rest" || status=1
# each server-process test in a run of its own; a server run that fails is tried again, at most four times: the
# tests that failed, by name, where the run ended with at most twenty failed, else the whole run (its own
# output shows every try)
# (a run that hangs is ended after fifteen minutes, with the servers it started, and counts as failed)
# (each try starts from the server configuration as built: a test changes the server's port and puts it back,
# which a run ended halfway would leave changed; each test is logged by name, to show where a run hung)
config=028_TorritixQuickConnect/bin/Debug/Torritix.QuickConnect.ServerHosts.Console.exe.config
cp "$config" "$log.server.config"
server_run() {
  cp "$log.server.config" "$config"
  # the machine's domain, for the server's connection points, and its name in a hosts file of the run's own (README)
  unshare -um sh -c "domainname example.local; cp /etc/hosts /tmp/qc-hosts.\$\$; echo \"127.0.0.1 \$(hostname).example.local\" >> /tmp/qc-hosts.\$\$; mount --bind /tmp/qc-hosts.\$\$ /etc/hosts; rm /tmp/qc-hosts.\$\$; exec timeout 900 dotnet test tests/Torritix.QuickConnect.Tests.csproj --no-build --logger 'console;verbosity=normal' --filter '$2'" > "$log.$1" 2>&1
  local rc=$?
  pkill -f '^(/usr/bin/)?mono [^ ]*(ServerHosts[.]Console|NetTcpPortSharing|testhost[.a-z0-9]*)[.]exe'
  return $rc
}
for t in MigrationIntoTheRunningServer Tests.OnServer; do
  filter="FullyQualifiedName~$t" earlier=0 ok=0
  for try in 1 2 3 4 5; do
    server_run "$t" "$filter" && { ok=1; break; }
    cat "$log.$t"
    names=$(grep -oE "^ +Failed Torritix[A-Za-z0-9_.]+" "$log.$t" | awk '{print $2}' | sort -u)
    count=$(echo "$names" | grep -c .)
    if grep -q "^Total tests:" "$log.$t" && [ "$count" -ge 1 ] && [ "$count" -le 20 ]; then
      earlier=$((earlier + $(grep -oE "^ +Passed: +[0-9]+" "$log.$t" | awk '{s+=$2} END {print s+0}')))
      filter=$(echo "$names" | sed 's/^/FullyQualifiedName~/' | paste -sd'|')
    else
      filter="FullyQualifiedName~$t" earlier=0
    fi
    [ "$try" -lt 5 ] && echo "running the $t tests once more (try $try failed): $filter"
  done
  [ "$ok" -eq 1 ] || status=1
  cat "$log.$t" | tee -a "$log" >/dev/null; cat "$log.$t"
  echo "Passed: $earlier" >> "$log"
done
passed=$(grep -oE "Passed: +[0-9]+" "$log" | awk '{s+=$2} END {print s+0}')
failed=$(grep -oE "Failed: +[0-9]+" "$log" | awk '{s+=$2} END {print s+0}')
echo "$passed passed, $failed failed"
[ "$passed" -gt 0 ] || status=1
exit $status
