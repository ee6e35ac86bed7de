#!/usr/bin/env bash
# Builds the library, its tests and the example, then runs the tests under mono, on a virtual X display, with
# the per-user data folder in a temporary HOME.
set -eu
cd "$(dirname "$0")/.."
dotnet build tests/Up2Date.Tests -nologo -v q
dotnet build example/Up2DateExample -nologo -v q
out=tests/Up2Date.Tests/bin/Debug/net48
export HOME=$(mktemp -d) MONO_IOMAP=all
xvfb-run -a -s "-screen 0 1280x1024x24" mono $out/xunit.console.exe $out/Up2Date.Tests.dll -noshadow
