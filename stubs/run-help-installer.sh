#!/usr/bin/env bash
# Starts the help installer (HelpInstaller/) here, where Visual Studio's help viewers and the
# vendor's download site are absent. It lays out a sample install folder, serves its help zips
# from a local web server (python3 -m http.server on 127.0.0.1), points %programfiles% at copies
# of the help viewer stand-in (help-viewer.sh) and runs the built HelpInstaller.exe with mono
# from the install folder's Setup subfolder. Arguments go to the installer, e.g.
#   stubs/run-help-installer.sh /vshelps 2010,2017
#   stubs/run-help-installer.sh /vshelps 2010,2017 /uninstall
# HELP_ZIPS names the zips served (default "Alpha Beta"), HELP_PAGES the help pages laid out
# (default the same; a name not in HELP_ZIPS gives a 404). HELP_DEMO_DIR is the sample's folder.
set -euo pipefail
stubs="$(cd "$(dirname "$0")" && pwd)"
exe="$stubs/../HelpInstaller/bin/${CONFIGURATION:-Debug}/net48/HelpInstaller.exe"
demo="${HELP_DEMO_DIR:-${TMPDIR:-/tmp}/help-installer-demo}"
zips="${HELP_ZIPS:-Alpha Beta}"
pages="${HELP_PAGES:-$zips}"
install="$demo/Sample Product"
[ -f "$exe" ] || dotnet build "$stubs/../HelpInstaller/HelpInstaller.csproj" -c "${CONFIGURATION:-Debug}"

# The help viewers, found under %programfiles%\Microsoft Help Viewer\v<version>.
pf="$demo/Program Files"
for v in v1.0 v2.0 v2.1 v2.2 v2.3; do
	mkdir -p "$pf/Microsoft Help Viewer/$v"
	name=hlpctntmgr.exe; [ $v = v1.0 ] && name=helplibmanager.exe
	cp "$stubs/help-viewer.sh" "$pf/Microsoft Help Viewer/$v/$name"
	chmod +x "$pf/Microsoft Help Viewer/$v/$name"
done

# The site: one zip per help, holding its helpcontentsetup.msha and a content file.
mkdir -p "$demo/www" "$install/Setup" "$install/Help"
for z in $zips; do
	python3 -c 'import sys, zipfile
with zipfile.ZipFile(sys.argv[1], "w") as z:
    z.writestr("helpcontentsetup.msha", "<html><body><div class=\"package-list\">" + sys.argv[2] + "</div></body></html>")
    z.writestr("content/" + sys.argv[2] + ".mshc", "help content of " + sys.argv[2])' "$demo/www/$z.zip" "$z"
done
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 -m http.server "$port" --bind 127.0.0.1 --directory "$demo/www" >"$demo/http.log" 2>&1 &
server=$!
trap 'kill $server' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.1; done

# The pages the installer reads: the zip's URL stands between the first pair of single quotes.
rm -f "$install/Help/Download "*" Offline Help.htm"
for p in $pages; do
	echo "<html><body><a href='http://127.0.0.1:$port/$p.zip'>Download $p help</a></body></html>" >"$install/Help/Download $p Offline Help.htm"
done

cd "$install/Setup"
MONO_IOMAP=all programfiles="$pf" mono "$exe" "$@"
echo "Install folder: $install (log: Help/HelpInstaller.log)"
echo "Help viewer stand-in logs: $pf/Microsoft Help Viewer/v*/*.log"
