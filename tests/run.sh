#!/usr/bin/env bash
# Builds the setup, then runs it and the uninstaller it ships as their users do: under Mono (in Xvfb
# when there is no display), with HOME in a temporary folder that holds every install and the registry.
set -u
[ -n "${DISPLAY:-}" ] || exec xvfb-run -a bash "$0" "$@"
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/src/Setup/BrivelinNailsSetup.csproj" -c Release -nologo -v q || exit 1
setup="$root/src/Setup/bin/Release/net48/BrivelinNailsSetup.exe"
export HOME=$(mktemp -d)
unset XDG_DATA_HOME
cd "$HOME"
key="$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/uninstall/brivelinnails"
passed=0 failed=0

click() { timeout 30 xdotool search --sync --onlyvisible --name "^$1\$" mousemove --window %1 5 5 click 1 >/dev/null; }
installed() { printf BRIVELIN-NAILS-WINDOWS-INSTALL-V1 | cmp -s - "$1/.brivelin-nails-install" && [ -s "$1/Brivelin Nails.exe" ]; }

silent_install_writes_files_and_key()
{
    local dir="$HOME/Brivelin Nails Test 1"
    mono "$setup" /SILENT /NOSHORTCUTS "/TESTDIR=$dir" && installed "$dir" &&
        [ -s "$dir/Uninstall Brivelin Nails.exe" ] && [ -s "$dir/BrivelinNails-v2.ico" ] && [ -s "$dir/LEEME - DESINSTALAR.txt" ] &&
        tr -d '\n' < "$key/values.xml" | grep -Fq "\"InstallLocation\"type=\"string\">$dir<" &&
        grep -Fq "&quot;$dir/Uninstall Brivelin Nails.exe&quot;" "$key/values.xml"
}

noregistry_writes_no_key()
{
    rm -rf "$HOME/.mono"
    mono "$setup" /SILENT /NOSHORTCUTS /NOREGISTRY "/TESTDIR=$HOME/Brivelin Nails Test 2" && installed "$HOME/Brivelin Nails Test 2" && [ ! -e "$key" ]
}

testdir_outside_test_folders_is_refused()
{
    rm -rf "$HOME/.mono"
    ! mono "$setup" /SILENT /NOSHORTCUTS "/TESTDIR=$HOME/Otra carpeta" 2>/dev/null && [ ! -e "$HOME/Otra carpeta" ] && [ ! -e "$key" ]
}

failed_install_exits_1()
{
    touch "$HOME/Brivelin Nails Test 3"
    mono "$setup" /SILENT /NOSHORTCUTS "/TESTDIR=$HOME/Brivelin Nails Test 3"
    [ $? -eq 1 ]
}

dialogs_cancel_or_install_and_open()
{
    local dir="$HOME/Brivelin Nails Test 4"
    mono "$setup" /NOSHORTCUTS /NOREGISTRY "/TESTDIR=$dir" & click Cancel && wait $! && [ ! -e "$dir" ] || return 1
    mono "$setup" /NOSHORTCUTS /NOREGISTRY "/TESTDIR=$dir" & click OK && click Yes && wait $! && installed "$dir" &&
        timeout 30 xdotool search --sync --onlyvisible --name '^Brivelin Nails$' >/dev/null
    local result=$?
    pkill -f "$dir/Brivelin Nails.exe"
    return $result
}

uninstaller_removes_folder_and_key()
{
    local dir="$HOME/Brivelin Nails Test 5"
    mono "$setup" /SILENT /NOSHORTCUTS "/TESTDIR=$dir" && [ -e "$key" ] &&
        mono "$dir/Uninstall Brivelin Nails.exe" /SILENT && [ ! -e "$dir" ] && [ ! -e "$key" ]
}

uninstaller_refuses_folder_without_marker()
{
    mkdir -p "$HOME/sin marca" "$HOME/otra marca"
    cp "$root/src/Uninstaller/bin/Release/net48/Uninstall.exe" "$HOME/sin marca/"
    cp "$root/src/Uninstaller/bin/Release/net48/Uninstall.exe" "$HOME/otra marca/"
    printf BRIVELIN-NAILS-WINDOWS-INSTALL-V2 > "$HOME/otra marca/.brivelin-nails-install"
    ! mono "$HOME/sin marca/Uninstall.exe" /SILENT && [ -e "$HOME/sin marca/Uninstall.exe" ] &&
        ! mono "$HOME/otra marca/Uninstall.exe" /SILENT && [ -e "$HOME/otra marca/Uninstall.exe" ]
}

for test in silent_install_writes_files_and_key noregistry_writes_no_key testdir_outside_test_folders_is_refused failed_install_exits_1 \
    dialogs_cancel_or_install_and_open uninstaller_removes_folder_and_key uninstaller_refuses_folder_without_marker
do
    if $test; then passed=$((passed + 1)); echo "ok: $test"; else failed=$((failed + 1)); echo "FAIL: $test"; fi
done
rm -rf "$HOME"
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
