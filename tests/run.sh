#!/usr/bin/env bash
# Builds the program, the SQL Server stand-in and the tests, makes the mail server stand-in's
# certificate, and runs the tests under Mono (in Xvfb when there is no display).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build stubs/sqlserver -nologo -v q
dotnet build tests -nologo -v q
export SMTP_CERT_DIR="${SMTP_CERT_DIR:-/var/tmp/fileinspection-smtp-cert}"
[ -f "$SMTP_CERT_DIR/localhost.crt" ] || bash stubs/smtp/make_cert.sh "$SMTP_CERT_DIR"
runner="$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)"
run=(mono "$runner" tests/bin/Debug/net48/FileInspection.Tests.dll -parallel none -noshadow "$@")
if [ -z "${DISPLAY:-}" ]; then run=(xvfb-run -a "${run[@]}"); fi
set +e
"${run[@]}" | tee /tmp/fileinspection-tests.out
status=${PIPESTATUS[0]}
set -e
# The runner's summary as a plain "N passed, N failed" line.
awk -F'[:,]' '/Total: [0-9]+, Errors/ { t=$2; e=$4; f=$6; s=$8 } END { if (t != "") printf "%d passed, %d failed, %d skipped\n", t-e-f-s, e+f, s }' /tmp/fileinspection-tests.out
exit "$status"
