#!/bin/bash
# Builds every part of FusionView.sln and runs the tests under Mono.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build FusionView.sln -nologo -clp:NoSummary -v:q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
export MONO_IOMAP=all
# The Discovery Tool's tests talk to a stand-in camera in network namespaces of their own (needs root).
bash ConfigureICVRs/netns.sh
ip netns exec fv-tool xvfb-run -a mono "$runner" tests/FusionView.Tests/bin/Debug/net48/FusionView.Tests.dll -noappdomain -xml /tmp/fusionview-tests.xml
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse('/tmp/fusionview-tests.xml').getroot().find('assembly')
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
