#!/bin/bash
# Runs the site on this machine: nginx (127.0.0.1:8080, site/nginx.conf) -> fastcgi-mono-server4 (MagSite),
# and the product-search stand-in (127.0.0.1:8081) when it is built.
#   ./site.sh start [DATA_DIR]   builds, starts, waits until the site answers
#   ./site.sh stop               stops what start started
# Pid, log and temp files go in run/.
cd "$(dirname "$0")" || exit 1
ROOT=$(pwd)
RUN=$ROOT/run
SITE=$ROOT/MagSite
URL=http://127.0.0.1:8080/

stop() {
	for name in nginx peru fastcgi; do
		[ -f "$RUN/$name.pid" ] || continue
		pid=$(cat "$RUN/$name.pid")
		kill "$pid" 2>/dev/null
		for i in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
		rm -f "$RUN/$name.pid"
	done
}

start() {
	for name in nginx fastcgi; do
		[ -f "$RUN/$name.pid" ] && kill -0 "$(cat "$RUN/$name.pid")" 2>/dev/null &&
			{ echo "The site is already running: ./site.sh stop first" >&2; exit 1; }
	done
	stop
	# サイト (ライブラリと代替を含む) と商品検索の代替をビルドする。テストはビルドしない (テストの実行中に起動されるので)
	for project in MagSite/MagSite.csproj stubs/PeruService/PeruService.csproj; do
		dotnet build "$project" -nologo -v q || exit 1
	done
	mkdir -p "$RUN/temp"
	# データフォルダ: 指定があれば web.config が読み込む appSettings.local.config に書く。なければサイトのフォルダ
	if [ -n "$1" ]; then
		mkdir -p "$1" && DATA=$(cd "$1" && pwd) || exit 1
		printf '<appSettings>\n\t<add key="ExternalDocumentRootDirectory" value="%s" />\n</appSettings>\n' "$DATA" > "$SITE/appSettings.local.config"
	else
		DATA=$SITE
		rm -f "$SITE/appSettings.local.config"
	fi
	ln -sfn "$DATA" "$RUN/data"

	fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:9000 < /dev/null > "$RUN/fastcgi.log" 2>&1 &
	echo $! > "$RUN/fastcgi.pid"
	if [ -f stubs/PeruService/bin/PeruService.exe ]; then
		mono stubs/PeruService/bin/PeruService.exe 8081 stubs/PeruService/catalogue.xml < /dev/null > "$RUN/peru.log" 2>&1 &
		echo $! > "$RUN/peru.pid"
	fi
	# root で動かすときはワーカーも root (nginx の既定は nobody)
	[ "$(id -u)" = 0 ] && user="user root;"
	nginx -p "$RUN/" -c "$ROOT/site/nginx.conf" ${user:+-g "$user"} || { stop; exit 1; }

	# 最初の要求でページがコンパイルされるので時間がかかる
	for i in $(seq 120); do
		kill -0 "$(cat "$RUN/fastcgi.pid")" 2>/dev/null || break
		code=$(curl -s -o /dev/null -w '%{http_code}' "${URL}SiteMap.aspx")
		if [ "$code" != 000 ] && [ "$code" != 502 ] && [ "$code" != 504 ]; then
			echo "Site: $URL (data folder: $DATA)"
			return 0
		fi
		sleep 1
	done
	echo "The site did not answer; see $RUN/*.log" >&2
	stop
	exit 1
}

case "$1" in
	start) start "$2" ;;
	stop) stop ;;
	*) echo "usage: $0 start [DATA_DIR] | stop" >&2; exit 2 ;;
esac
