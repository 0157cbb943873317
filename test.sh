#!/usr/bin/env bash
# Builds and runs all tests, with the cloud stand-in (stubs/cloud) started for them on 127.0.0.1:3900 and stopped after.
set -euo pipefail
cd "$(dirname "$0")"
[ -d stubs/cloud/node_modules ] || (cd stubs/cloud && npm ci --no-audit --no-fund)
node stubs/cloud/start.js 3900 > "${TMPDIR:-/tmp}/dalvitra-cloud.log" 2>&1 &
cloud=$!
trap 'kill $cloud 2>/dev/null || true' EXIT
for _ in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/3900) 2>/dev/null && break; sleep 0.2; done
CLOUD_URL=http://127.0.0.1:3900 dotnet test tests/DalviTra.Tests
