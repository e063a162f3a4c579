#!/bin/sh
# Tests of bin/Program.exe (built by ./build.sh): its start, and the assemblies it serves from its
# resource set.
export LANG=C.UTF-8
cd "$(dirname "$0")/.."
passed=0 failed=0
check() {
	if [ "$2" = "$3" ]; then passed=$((passed + 1)); else failed=$((failed + 1)); printf 'FAIL %s:\n%s\n' "$1" "$2"; fi
}

out=$(xvfb-run -a mono bin/Program.exe 一 two 2>&1; echo "exit $?")
libraries=$(printf '%s\n' "$out" | awk '$1 == "library" { n++; sub(/,.*/, "", $3); if ($2 != $3 ".dll") n = -99 } END { print n }')
check start "$(printf '%s\n' "$out" | grep -v '^library ')
libraries $libraries" "unit 降車ボタン早押し選手権
file 降車ボタン早押し選手権.rdrx 0 bytes
argument 一
argument two
exit 0
libraries 20"

out=$(csharp -e 'var t = System.Reflection.Assembly.LoadFrom("bin/Program.exe").GetType("MainClass");
System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
var a = System.Reflection.Assembly.Load("utopiatHost, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null");
var list = (Dictionary<string, System.Reflection.Assembly>)t.GetField("list").GetValue(null);
print(a == list[a.FullName] && a.Location == "" ? "served" : "not served");
try { System.Reflection.Assembly.Load("NoSuch, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"); }
catch (System.IO.FileNotFoundException) { print("not found"); }' 2>&1)
check "served assemblies" "$out" "served
not found"

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
