#!/bin/bash
# Starts Hitchhiker here under Mono, on the device stand-in (see README "Stand-ins").
#   AIR=file        the access points around the device (default stubs/air.txt)
#   REDIRECT=url    the test web server answers 302 to url (a captive portal) instead of 200
set -e
cd "$(dirname "$0")"
dotnet build Hitchhiker.csproj -nologo -v q
stubs/device/setup

# Points the connection test at this machine's web server, where no settings exist yet.
settings="/My Documents/Hitchhiker/Hitchhiker2.config"
if [ ! -f "$settings" ] && [ ! -f "$(dirname "$settings")/Hitchhiker.config" ]; then
	mkdir -p "$(dirname "$settings")"
	cat > "$settings" <<XML
<GlobalSettings><TargetWebServer xmlns="http://www.quanonor.example/Schema/Hitchhiker/GlobalSettings/Version1">http://localhost/</TargetWebServer></GlobalSettings>
XML
fi

python3 stubs/web.py 80 $REDIRECT &
web=$!
trap 'kill $web' EXIT

FONTCONFIG_FILE=$PWD/stubs/fonts.conf LD_LIBRARY_PATH=$PWD/stubs/device/lib MONO_IOMAP=all HITCHHIKER_AIR=${AIR:-$PWD/stubs/air.txt} mono bin/Debug/net48/Hitchhiker.exe
